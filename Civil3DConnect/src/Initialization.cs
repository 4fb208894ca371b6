/*
 * AutoCAD extension entry point that runs C3DQuadri.Initialize on load; Terminate does nothing.
 */
using Autodesk.AutoCAD.Runtime;

namespace Civil3DConnect
{
    public class Initialization : IExtensionApplication
    {
        public void Initialize()
        {
            C3DQuadri.Initialize();
        }

        public void Terminate()
        {
        }
    }
}
