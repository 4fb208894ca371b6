/*
 * Describes an annotation feature request and the reply it produces, each serialized field by
 * field through a BinaryStream. The command writes its base header, mode, task and database GUIDs,
 * object id, text style, alignment and update mode. It then writes four counted lists and three
 * geometry objects, and ends with its embedded result, so one stream carries both request and
 * reply. The result repeats most of the text style and geometry layout but leads with error code,
 * object id, type id and version, and has no GUIDs, mode or update mode. Each Decode reads exactly
 * the order its Encode writes.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class AnnotationFeatureCommand : NovapointCommandBase
	{
		/// <summary>
		/// These defaults give every list and geometry member an instance. Encode reads their
		/// counts and calls Encode on them directly, and Decode fills these same instances.
		/// </summary>
		public AnnotationFeatureCommand() : base()
		{
			TextList = new List<string>();
			Font = "";
			Height = 1.0;
			Width = 1.0;
			Blocking = 1;
			ReferenceScale = 1;
			AnnotationOn = true;
			SymbolMode = true;
			Attributes = new List<KeyValuePair<string, string>>();

			RepresentationPoint = new Point();
			InsertionPoints = new List<Point>();
			ShiftSet = new List<double>();
			Polyline = new Polyline();
			Leader = new Polyline();
			TextRefX = HorizontalAlignment.HALIGN_LEFT_T;
			TextRefY = VerticalAlignment.VALIGN_BASE_T;

			m_result = new AnnotationFeatureCommandResult();
		}

		public override void Invoke(ICommandInvokerStrategy invokerStrategy)
		{
			invokerStrategy.Invoke(this);
		}

		public override ICommandResult Result
		{
			get { return m_result; }
		}

		public override CommandIds CommandId
		{
			get { return CommandIds.ANNOTATION_FEATURE; }
		}

		public override void Encode(Streaming.BinaryStream stream)
		{
			base.Encode(stream);
			stream.Write(this.Mode);
			// GUIDs travel as their string form; Decode rebuilds them with the Guid string
			// constructor, which throws on text that is not a GUID.
			stream.Write(this.TaskGUID.ToString());
			stream.Write(this.DBGUID.ToString());
			stream.Write(this.ObjectId);
			stream.Write(this.Font);
			stream.Write(this.Height);
			stream.Write(this.Width);
			stream.Write(this.Blocking);
			stream.Write(this.ReferenceScale);
			// Booleans are sent as 16-bit values, 1 for true and 0 for false, and the alignments
			// as their enum values cast to short.
			stream.Write(this.AnnotationOn ? (short)1 : (short)0);
			stream.Write(this.SymbolMode ? (short)1 : (short)0);
			stream.Write((short)this.TextRefX);
			stream.Write((short)this.TextRefY);
			stream.Write(this.UpdateMode);

			// Each list is written as an int count followed by its items, in the order text,
			// insertion points, attribute pairs, shifts; an empty list writes only 0.
			stream.Write(this.TextList.Count);
			foreach (var text in this.TextList)
			{
				stream.Write(text);
			}
			stream.Write(this.InsertionPoints.Count);
			foreach (var insertPoint in this.InsertionPoints)
			{
				insertPoint.Encode(stream);
			}
			stream.Write(Attributes.Count);
			foreach (var attribute in Attributes)
			{
				stream.Write(attribute.Key);
				stream.Write(attribute.Value);
			}
			stream.Write(ShiftSet.Count);
			foreach (var shift in ShiftSet)
			{
				stream.Write(shift);
			}

			// These three members have no count or presence flag in the stream, so each must be
			// non-null when encoding.
			this.RepresentationPoint.Encode(stream);
			this.Polyline.Encode(stream);
			Leader.Encode(stream);

			// The result is appended after the request fields, so a command stream ends with the
			// reply layout.
			m_result.Encode(stream);
		}



		public override void Decode(Streaming.BinaryStream stream)
		{
			base.Decode(stream);
			// These locals are reused for every count, id and double read below.
			int size;
			long longValue;
			double doubleValue;
			stream.Read(out int i);
			this.Mode = i;
			stream.Read(out string SGUID);
			this.TaskGUID = new System.Guid(SGUID);
			stream.Read(out SGUID);
			this.DBGUID = new System.Guid(SGUID);
			stream.Read(out longValue);
			this.ObjectId = longValue;
			stream.Read(out string test);
			this.Font = test;
			stream.Read(out doubleValue);
			this.Height = doubleValue;
			stream.Read(out doubleValue);
			this.Width = doubleValue;
			stream.Read(out i);
			this.Blocking = i;
			stream.Read(out i);
			this.ReferenceScale = i;
			stream.Read(out short v);
			// Any value other than exactly 1 decodes as false.
			this.AnnotationOn = v == (short)1;
			stream.Read(out v);
			this.SymbolMode = v == (short)1;
			stream.Read(out v);
			// The short is cast straight to the enum without a range check, so an unknown number
			// is kept as is.
			this.TextRefX = (HorizontalAlignment)v;
			stream.Read(out v);
			this.TextRefY = (VerticalAlignment)v;
			stream.Read(out i);
			this.UpdateMode = i;
			
			// Each list is cleared before refilling, so decoding into an existing instance
			// replaces its items rather than appending to them.
			this.TextList.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				stream.Read(out string text);
				this.TextList.Add(text);
			}
			this.InsertionPoints.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				// A fresh Point per entry keeps the list items from sharing one instance.
				var insertPoint = new Point();
				insertPoint.Decode(stream);
				this.InsertionPoints.Add(insertPoint);
			}
			this.Attributes.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				stream.Read(out string key);
				stream.Read(out string text);
				this.Attributes.Add(new KeyValuePair<string, string>(key, text));
			}
			this.ShiftSet.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				stream.Read(out doubleValue);
				this.ShiftSet.Add(doubleValue);
			}

			// These decode into the objects the constructor created, so those members must not be
			// null here.
			this.RepresentationPoint.Decode(stream);
			this.Polyline.Decode(stream);
			Leader.Decode(stream);

			m_result.Decode(stream);
		}
		/// <summary>
		/// GroupingType
		/// </summary>
		public int Mode { get; set; }
		/// <summary>
		/// Unique identifier for the task.
		/// </summary>
		public System.Guid TaskGUID { get; set; }
		/// <summary>
		/// Unique identifier for the database.
		/// </summary>
		public System.Guid DBGUID { get; set; }

		/// <summary>
		/// Object id for the grouping object.
		/// </summary>
		public long ObjectId { get; set; }

		/// <summary>
		/// string
		/// </summary>

		public List<string> TextList { get; set; }

		/// <summary>
		/// string
		/// </summary>
		public string Font { get; set; }
		/// <summary>
		/// System.Double
		/// </summary>
		public double Height { get; set; }
		/// <summary>
		/// System.Double
		/// </summary>
		public double Width { get; set; }
		/// <summary>
		/// System.Int32
		/// </summary>
		public int Blocking { get; set; }
		/// <summary>
		/// System.Int32
		/// </summary>
		public int ReferenceScale { get; set; }
		/// <summary>
		/// System.Boolean
		/// </summary>
		public bool AnnotationOn { get; set; }
		/// <summary>
		/// System.Boolean
		/// </summary>
		public bool SymbolMode { get; set; }
		/// <summary>
		/// list of string pairs
		/// </summary>
		public List<KeyValuePair<string, string>> Attributes { get; set; }

		/// <summary>
		/// A substitution point for the text that can't be printed within the polyline limits.
		/// </summary>
		public Point RepresentationPoint { get; set; }

		/// <summary>
		/// A point for the text's insertion point
		/// </summary>
		public List<Point> InsertionPoints { get; set; }
		/// <summary>
		/// Shift values are streamed as a count then one double each, right after the attribute
		/// pairs.
		/// </summary>
		public List<double> ShiftSet { get; set; }

		/// <summary>
		/// The polyline that represents the text placement area
		/// </summary>
		public Polyline Polyline { get; set; }

		/// <summary>
		/// Streamed after Polyline with no presence flag.
		/// </summary>
		public Polyline Leader { get; set; }
		public HorizontalAlignment TextRefX { get; set; }
		public VerticalAlignment TextRefY { get; set; }
		/// <summary>
		/// Sent between TextRefY and the text list count; the result has no matching field.
		/// </summary>
		public int UpdateMode { get; set; }

		private AnnotationFeatureCommandResult m_result;
	}

	public class AnnotationFeatureCommandResult : ICommandResult
	{
		public AnnotationFeatureCommandResult()
		{
			// ErrorCode starts at -100 rather than 0, so a result never filled by Decode or the
			// handler differs from one that reported 0. The other defaults match the command's.
			this.ErrorCode = -100;
			TextList = new List<string>();
			Font = "";
			Height = 1.0;
			Width = 1.0;
			Blocking = 1;
			ReferenceScale = 1;
			AnnotationOn = true;
			SymbolMode = true;
			Attributes = new List<KeyValuePair<string, string>>();

			RepresentationPoint = new Point();
			InsertionPoints = new List<Point>();
			ShiftSet = new List<double>();
			Polyline = new Polyline();
			Leader = new Polyline();
			TextRefX = HorizontalAlignment.HALIGN_LEFT_T;
			TextRefY = VerticalAlignment.VALIGN_BASE_T;
		}

		public void Encode(Streaming.BinaryStream stream)
		{
			// The reply header is the error code, then object id, type id and version as longs.
			// The same text-style fields the command sends follow it, minus update mode.
			stream.Write(this.ErrorCode);
			stream.Write(this.ObjectId);
			stream.Write(this.TypeId);
			stream.Write(this.Version);
			stream.Write(this.Font);
			stream.Write(this.Height);
			stream.Write(this.Width);
			stream.Write(this.Blocking);
			stream.Write(this.ReferenceScale);
			stream.Write(this.AnnotationOn ? (short)1 : (short)0);
			stream.Write(this.SymbolMode ? (short)1 : (short)0);
			stream.Write((short)this.TextRefX);
			stream.Write((short)this.TextRefY);

			stream.Write(this.TextList.Count);
			foreach (var text in this.TextList)
			{
				stream.Write(text);
			}
			stream.Write(this.InsertionPoints.Count);
			foreach (var insertPoint in this.InsertionPoints)
			{
				insertPoint.Encode(stream);
			}
			stream.Write(Attributes.Count);
			foreach (var attribute in Attributes)
			{
				stream.Write(attribute.Key);
				stream.Write(attribute.Value);
			}
			stream.Write(ShiftSet.Count);
			foreach (var shift in ShiftSet)
			{
				stream.Write(shift);
			}

			this.RepresentationPoint.Encode(stream);
			this.Polyline.Encode(stream);
			Leader.Encode(stream);
		}


		public void Decode(Streaming.BinaryStream stream)
		{
			stream.Read(out int i);
			this.ErrorCode = i;
			// The three longs are read in the header order Encode writes: object id, type id,
			// version.
			stream.Read(out long longValue);
			this.ObjectId = longValue;
			stream.Read(out longValue);
			this.TypeId = longValue;
			stream.Read(out longValue);
			this.Version = longValue;
			double doubleValue;
			stream.Read(out string test);
			this.Font = test;
			stream.Read(out doubleValue);
			this.Height = doubleValue;
			stream.Read(out doubleValue);
			this.Width = doubleValue;
			stream.Read(out i);
			this.Blocking = i;
			stream.Read(out i);
			this.ReferenceScale = i;
			stream.Read(out short v);
			this.AnnotationOn = v == (short)1;
			stream.Read(out v);
			this.SymbolMode = v == (short)1;
			stream.Read(out v);
			this.TextRefX = (HorizontalAlignment)v;
			stream.Read(out v);
			this.TextRefY = (VerticalAlignment)v;
			// Lists are cleared and refilled in the same order as the command's Decode.
			this.TextList.Clear();
			stream.Read(out int size);
			for (int j = 0; j < size; j++)
			{
				stream.Read(out string text);
				this.TextList.Add(text);
			}
			this.InsertionPoints.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				var insertPoint = new Point();
				insertPoint.Decode(stream);
				this.InsertionPoints.Add(insertPoint);
			}
			this.Attributes.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				stream.Read(out string key);
				stream.Read(out string text);
				this.Attributes.Add(new KeyValuePair<string, string>(key, text));
			}
			this.ShiftSet.Clear();
			stream.Read(out size);
			for (int j = 0; j < size; j++)
			{
				stream.Read(out doubleValue);
				this.ShiftSet.Add(doubleValue);
			}

			// Decoded in place into the constructor's instances, matching the last three writes in
			// Encode.
			this.RepresentationPoint.Decode(stream);
			this.Polyline.Decode(stream);
			Leader.Decode(stream);
		}
		/// <summary>
		///Errorcode for the command.
		/// </summary>
		public int ErrorCode { get; set; }
		/// <summary>
		/// Object id fo the grouping object.
		/// </summary>
		public long ObjectId { get; set; }
		/// <summary>
		/// Type id for the grouping object.
		/// </summary>
		public long TypeId { get; set; }
		/// <summary>
		/// Version for the grouping object.
		/// </summary>
		public long Version { get; set; }

		/// <summary>
		/// string
		/// </summary>
		public List<string> TextList { get; set; }

		/// <summary>
		/// string
		/// </summary>
		public string Font { get; set; }
		/// <summary>
		/// System.Double
		/// </summary>
		public double Height { get; set; }

		/// <summary>
		/// System.Double
		/// </summary>
		public double Width { get; set; }
		/// <summary>
		/// System.Int32
		/// </summary>
		public int Blocking { get; set; }
		/// <summary>
		/// System.Int32
		/// </summary>
		public int ReferenceScale { get; set; }
		/// <summary>
		/// System.Boolean
		/// </summary>
		public bool AnnotationOn { get; set; }
		/// <summary>
		/// System.Boolean
		/// </summary>
		public bool SymbolMode { get; set; }
		/// <summary>
		/// list of string pairs
		/// </summary>
		public List<KeyValuePair<string, string>> Attributes { get; set; }

		/// <summary>
		/// A substitution point for the text that can't be printed within the polyline limits.
		/// </summary>
		public Point RepresentationPoint { get; set; }

		/// <summary>
		/// A point for the text's insertion point
		/// </summary>
		public List<Point> InsertionPoints { get; set; }
		/// <summary>
		/// Same count-then-doubles encoding as the command's ShiftSet.
		/// </summary>
		public List<double> ShiftSet { get; set; }

		/// <summary>
		/// The polyline that represents the text placement area
		/// </summary>
		public Polyline Polyline { get; set; }

		/// <summary>
		/// Last member written by Encode.
		/// </summary>
		public Polyline Leader { get; set; }
		public HorizontalAlignment TextRefX { get; set; }

		public VerticalAlignment TextRefY { get; set; }
	}

}
