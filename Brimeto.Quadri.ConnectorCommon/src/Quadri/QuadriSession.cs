using Novapoint.Service.TaskConnector;
using System.Diagnostics.CodeAnalysis;

namespace Brimeto.Quadri.ConnectorCommon.Quadri {
  [ExcludeFromCodeCoverage]
  public class QuadriSession : IQuadriSession {
    /// <summary>
    /// Provides access to Quadri BIM Navigator's SB Scripting API via the TaskConnector Session object.
    /// The object abstraction design pattern.
    /// </summary>
    public Session BackingSession { get; }

    /// <summary>
    /// The session is stored as given; every call below goes straight to it.
    /// </summary>
    public QuadriSession(Session session) {
      this.BackingSession = session;
    }

    public void StartSession(IQuadriTask task) {
      // The cast means only QuadriTask instances can be passed; any other IQuadriTask
      // implementation throws InvalidCastException here.
      BackingSession.StartSession(((QuadriTask)task).BackingTask);
    }

    public void EndSession() {
      BackingSession.EndSession();
    }

    public void Abort() {
      BackingSession.Abort();
    }

    public void ShowConversionRuleEditor() {
      BackingSession.ShowConversionRuleEditor();
    }
  }
}
