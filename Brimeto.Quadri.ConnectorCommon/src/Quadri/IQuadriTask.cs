using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;


namespace Brimeto.Quadri.ConnectorCommon.Quadri {
  public interface IQuadriTask{
    /// <summary>
    /// Setting this writes straight through to the backing task.
    /// </summary>
    string MainProjectFile { get; set; }

    string Name { get; }

    /// <summary>
    /// The path is slash-separated and built up from parent to child names.
    /// </summary>
    string Path { get; }

    long ID { get; }

    Guid GUID { get; }

    /// <summary>
    /// Each read returns new wrapper objects.
    /// </summary>
    List<IQuadriTask> ChildTasks { get; }

    /// <summary>
    /// Task Documents for this task (Documentation data is also transferred to Session in SetupConsumerApp())
    /// </summary>
    List<KeyValuePair<string, byte[]>> Documents { get; }
    
    /// <summary>
    /// Returns the query containing basis polygon for this task.
    /// </summary>
    Query CalculationBasisQuery { get; }

    void CreateFeature(Session session, Feature feature);

    void Delete(Task.DeleteMode mode);

    Alignment GetAlignment();

    FeatureSet GetClippedFeaturesFromInputQuery();

    bool IsTaskTypeComposite(); 
    
    bool IsTaskTypeComposed();

    bool IsTaskReservationStatusLocked();

    bool IsTaskReservationStatusUndefined();
    
    List<string> MiscProjectFiles { get; }
  }
}
