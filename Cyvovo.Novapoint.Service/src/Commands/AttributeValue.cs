/*
 * Holds one typed attribute value and streams it as an int type tag followed only by the payload
 * that tag selects. Encode and Decode switch on the same tag. A value tagged Undefined, or with
 * any unlisted number, carries no payload.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class AttributeValue : IStreaming
	{
		public enum AttributeValueType {Undefined = 0, Bool = 1, Int = 2, Double = 3, String = 4}

		public AttributeValueType ValueType { get; set; }
		public bool BoolValue { get; set; }
		public int IntValue { get; set; }
		public double DoubleValue { get; set; }
		public string StringValue { get; set; } = "";

		/// <summary>
		/// All payload fields start at their zero values whatever the type, so only the one
		/// matching ValueType is meaningful.
		/// </summary>
		public AttributeValue(AttributeValueType valueType = AttributeValueType.Undefined)
		{
			BoolValue = false;
			IntValue = 0;
			DoubleValue = 0.0;
			StringValue = "";
			ValueType = valueType;
		}

		public void Encode(BinaryStream stream)
		{
			stream.Write((int)ValueType);
			switch (ValueType)
			{
				case AttributeValueType.String:
					stream.Write(StringValue);
					break;
				case AttributeValueType.Int:
					stream.Write(IntValue);
					break;
				case AttributeValueType.Double:
					stream.Write(DoubleValue);
					break;
				case AttributeValueType.Bool:
					stream.Write(BoolValue);
					break;
				default:
					break;
			}
		}

		public void Decode(BinaryStream stream)
		{
			stream.Read(out int i);
			ValueType = (AttributeValueType)i;
			// Only the field the tag names is overwritten, and the other payload fields keep their
			// earlier values. For example, tag 2 followed by int 7 sets IntValue to 7 and leaves
			// StringValue untouched.
			switch (ValueType)
			{
				case AttributeValueType.String:
					{
						stream.Read(out string v);
						StringValue = v;
						break;
					}

				case AttributeValueType.Int:
					{
						stream.Read(out int v);
						IntValue = v;
						break;
					}

				case AttributeValueType.Double:
					{
						stream.Read(out double v);
						DoubleValue = v;
						break;
					}

				case AttributeValueType.Bool:
					{
						stream.Read(out bool v);
						BoolValue = v;
						break;
					}

				default:
					break;
			}
		}
	}
}
