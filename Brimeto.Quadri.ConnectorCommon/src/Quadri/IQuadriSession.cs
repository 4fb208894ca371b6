/*
 * Declares session control over a task: start, end, abort and opening the conversion rule editor.
 */
namespace Brimeto.Quadri.ConnectorCommon.Quadri {
  public interface IQuadriSession {
    void StartSession(IQuadriTask task);

    void EndSession();

    void Abort();

    void ShowConversionRuleEditor();
  }
}
