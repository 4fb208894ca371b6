/*
 * Exposes the arc-specific fields of an alignment sub-entity, keeping a typed reference next to
 * the one the base proxy holds.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	internal class AlignmentSubEntityArcProxy : AlignmentSubEntityProxy, IAlignmentSubEntityArcProxy
	{
		public AlignmentSubEntityArc BackingAlignmentSubArcEntity { get; }

		public bool Clockwise => BackingAlignmentSubArcEntity.Clockwise;

		public double Radius => BackingAlignmentSubArcEntity.Radius;

		public AlignmentSubEntityArcProxy(AlignmentSubEntity entity)
			: base(entity)
		{
			// With as, a sub-entity that is not an arc leaves this property null, while the
			// proxy-based constructor's cast throws instead.
			BackingAlignmentSubArcEntity = entity as AlignmentSubEntityArc;
		}

		public AlignmentSubEntityArcProxy(AlignmentSubEntityProxy entity)
			: base(entity)
		{
			BackingAlignmentSubArcEntity = (AlignmentSubEntityArc)entity.BackingAlignmentSubEntity;
		}
	}
}
