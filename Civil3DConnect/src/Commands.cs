/*
 * Registers the AutoCAD commands of the connector. Each command forwards to the single C3DQuadri
 * instance, except Help, which opens a community web page in the default browser.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect
{
    /// <summary>
    /// Left out of code coverage, because each command only forwards to C3DQuadri.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Commands
    {

        [CommandMethod("MILEREX_About")]
        public void About()
        {
            C3DQuadri.Instance.QuadriShowAbout();
        }

        [CommandMethod("MILEREX_Quadri_Clear_Task")]
        public void ClearTask()
        {
            C3DQuadri.Instance.QuadriClearData();
        }

        [CommandMethod("MILEREX_Quadri_Create_Task")]
        public void CreateTask()
        {
            C3DQuadri.Instance.QuadriCreateTask();
        }

        /// <summary>
        /// Despite the command and method name, this triggers receiving data from Quadri into the
        /// drawing.
        /// </summary>
        [CommandMethod("MILEREX_Quadri_Export_From_Quadri")]
        public void ExportFromQuadri()
        {
            C3DQuadri.Instance.QuadriReceiveData();
        }

        [CommandMethod("MILEREX_Help")]
        public void Help()
        {
            Help2025();
        }

        [CommandMethod("MILEREX_Quadri_Select_Filter_Objects")]
        public void SelectFilterObjects()
        {
            C3DQuadri.Instance.QuadriPickObjects();
        }

        [CommandMethod("MILEREX_Quadri_Select_Options")]
        public void SelectOptions()
        {
            C3DQuadri.Instance.QuadriShowSettings();
        }

        [CommandMethod("MILEREX_Quadri_Select_Task")]
        public void SelectTask()
        {
            C3DQuadri.Instance.QuadriSelectTask();
        }

        [CommandMethod("MILEREX_Quadri_Send_Data_To_Quadri")]
        public void SendData2Quadri()
        {
            C3DQuadri.Instance.QuadriSendData();
        }

        /// <summary>
        /// Switches the connector into legacy mode through the same shared instance.
        /// </summary>
        [CommandMethod("MILEREX_Quadri_Enable_Legacy_Mode")]
        public void EnableLegacyMode()
        {
            C3DQuadri.Instance.QuadriEnableLegacy();
        }
        private void Help2025()
        {
            // UseShellExecute is needed so the web address opens in the default browser rather
            // than being run as a program.
            Process.Start(new ProcessStartInfo(
                @"https://community.example/communities/publiccommunity?CommunityKey=COMMUNITY_KEY")
            { UseShellExecute = true });
        }
    }
}
