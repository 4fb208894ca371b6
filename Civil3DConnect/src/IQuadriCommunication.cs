/*
 * Handles the exchange with Quadri tasks. It lists task trees for general design, folders and
 * alignments, with the option of reserved tasks only. It also creates and updates tasks and finds
 * a subtask inside a task. ImportUsingNDAPI imports a task's data, and DwgExport sends a selection
 * to a task within a session. Both report progress, run inside the given transaction, take a scale
 * factor and return summary rows. CreateFeature adds a single feature, and
 * CreatePropertySetDefinition adds the property set definitions for a task.
 */
using System.Collections.Generic;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Civil3DConnect
{
    public interface IQuadriCommunication
    {
        IQuadriTask CreateGeneralDesignTask(string taskName, string parentTaskPath, IQuadriTask taskFolders);
        IQuadriTask GetGeneralDesignTasks(bool reservedTaskOnly);
        IQuadriTask GetTaskFolders(bool reservedTaskOnly);
        IQuadriTask GetAlignmentTasks(bool reservedTaskOnly);
        IQuadriTask FindSubTaskInTask(IQuadriTask task, IQuadriTask subtask);
        List<SummaryData> ImportUsingNDAPI(IQuadriTask generalDesignTask, IProgress progress, ITransactionProxy ts, double scale);
        IQuadriTask UpdateTask(IQuadriTask task);
        List<SummaryData> DwgExport(IQuadriTask quadriTask, IQuadriSession session, IProgress progress, QuadriConnectorSettings settings, ITransactionProxy ts, double scale, Selection exportList);
        void CreateFeature(IQuadriSession session, IQuadriTask task, Feature feature);
        void CreatePropertySetDefinition(ITransactionProxy ts, IQuadriTask quadriTask);
    }
}
