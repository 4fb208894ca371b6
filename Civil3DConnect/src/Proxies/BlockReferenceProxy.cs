/*
 * Entity proxy for a block reference that keeps the typed BlockReference next to the entity held
 * by the base proxy.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	internal class BlockReferenceProxy : EntityProxy, IBlockReferenceProxy
	{
        public BlockReference BackingBlockReference { get; }

		public BlockReferenceProxy(BlockReference blockReference) : base(blockReference)
		{
			BackingBlockReference = blockReference;
		}
	}
}
