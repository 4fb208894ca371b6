/*
 * Wraps a Civil 3D alignment as an entity proxy and takes its display color from the alignment
 * style, falling back to the base proxy's color otherwise.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System.Drawing;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	internal class AlignmentProxy : CivilEntityProxy, IAlignmentProxy
	{
		public Alignment BackingAlignment { get; }

		public AlignmentProxy(Alignment alignment) : base(alignment)
		{
			BackingAlignment = alignment;
		}

		public override Color GetColor(ITransactionProxy ts)
		{
			var trans = ts.ImplementedTransation as Autodesk.AutoCAD.DatabaseServices.Transaction;

            var alignStyle = trans.GetObject(BackingAlignment.StyleId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as AlignmentStyle;
            if(null != alignStyle)
            {
                // Display types are tried in enum declaration order, so the first visible
                // component decides the color.
                foreach (AlignmentDisplayStyleType enumVal in Enum.GetValues(typeof(AlignmentDisplayStyleType)))
                {
                    DisplayStyle model = alignStyle.GetDisplayStyleModel(enumVal);
                    if (null != model && model.Visible)
	                    return AcadColorToWindowsColor(model.Color, model.Layer, BackingDBObject.Database, trans);
                }
			}
            // Reached when the style id does not open as an AlignmentStyle or no display style
            // model is visible.
            return base.GetColor(ts);
        }
	}
}
