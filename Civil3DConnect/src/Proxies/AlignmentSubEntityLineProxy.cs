/*
 * Typed wrapper for a straight alignment sub-entity; both constructors store the base proxy's
 * object cast to the line type.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	internal class AlignmentSubEntityLineProxy : AlignmentSubEntityProxy, IAlignmentSubEntityLineProxy
	{
		public AlignmentSubEntityLine BackingAlignmentSubLineEntity { get; }

		public AlignmentSubEntityLineProxy(AlignmentSubEntityProxy entity)
			: base(entity)
		{
			// An explicit cast, so a proxy whose sub-entity is not a line throws
			// InvalidCastException here.
			BackingAlignmentSubLineEntity = (AlignmentSubEntityLine)entity.BackingAlignmentSubEntity;
		}

		public AlignmentSubEntityLineProxy(AlignmentSubEntity entity)
			: base(entity)
		{
			BackingAlignmentSubLineEntity = entity as AlignmentSubEntityLine;
		}
	}
}
