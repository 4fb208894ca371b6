/*
 * Exposes a spiral sub-entity's A value, entry and exit radii and direction on top of the general
 * sub-entity proxy.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	internal class AlignmentSubEntitySpiralProxy : AlignmentSubEntityProxy, IAlignmentSubEntitySpiralProxy
	{
		public AlignmentSubEntitySpiral BackingAlignmentSubSpiralEntity { get; }

		public double A => BackingAlignmentSubSpiralEntity.A;

		public double RadiusIn => BackingAlignmentSubSpiralEntity.RadiusIn;

		public double RadiusOut => BackingAlignmentSubSpiralEntity.RadiusOut;

		/// <summary>
		/// Converted by numeric value, so each Civil 3D direction maps to the proxy member with the
		/// same underlying number.
		/// </summary>
		public SpiralDirectionTypeProxy Direction => (SpiralDirectionTypeProxy)BackingAlignmentSubSpiralEntity.Direction;

		public AlignmentSubEntitySpiralProxy(AlignmentSubEntityProxy entity)
			: base(entity)
		{
			BackingAlignmentSubSpiralEntity = (AlignmentSubEntitySpiral)entity.BackingAlignmentSubEntity;
		}

		public AlignmentSubEntitySpiralProxy(AlignmentSubEntity entity)
			: base(entity)
		{
			// Null here if the sub-entity is not a spiral; the proxy-based constructor throws in
			// that case.
			BackingAlignmentSubSpiralEntity = entity as AlignmentSubEntitySpiral;
		}
	}
}
