/*
 * Plain data pair giving a state string for an id.
 */
namespace Logic.Graph.Nodes.Progress {
  public class ProgressStateChange {
    public string id;
    public string state;
  }
}
