/*
 * Base wrapper for a Civil 3D alignment sub-entity that forwards stations and type and wraps the
 * end points; the line, arc and spiral proxies derive from it.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	public class AlignmentSubEntityProxy : IAlignmentSubEntityProxy
	{
		public AlignmentSubEntity BackingAlignmentSubEntity { get; }

		/// <summary>
		/// A new Point2dProxy is built on every read, so two reads give different wrapper objects.
		/// </summary>
		public IPoint2dProxy StartPoint
		{
            get
			{
				return new Point2dProxy(BackingAlignmentSubEntity.StartPoint);
			}
		}

		public IPoint2dProxy EndPoint
		{
            get
			{
				return new Point2dProxy(BackingAlignmentSubEntity.EndPoint);
			}
		}

		public double StartStation => BackingAlignmentSubEntity.StartStation;

		public double EndStation => BackingAlignmentSubEntity.EndStation;

		/// <summary>
		/// Converted by numeric value, so proxy enum members must match the Civil 3D values.
		/// </summary>
		public AlignmentSubEntityTypeProxy SubEntityType => (AlignmentSubEntityTypeProxy)BackingAlignmentSubEntity.SubEntityType;

		public AlignmentSubEntityProxy(AlignmentSubEntityProxy entity)
		{
			// Shares the same sub-entity reference, which lets a typed proxy be made from a
			// general one.
			BackingAlignmentSubEntity = entity.BackingAlignmentSubEntity;
		}

		public AlignmentSubEntityProxy(AlignmentSubEntity entity)
		{
			BackingAlignmentSubEntity = entity;
		}
	}
}
