/*
 * Plain data pair of an id and a state string.
 */
namespace Logic.Graph.Nodes.Progress {
  public class ProgressObjective {
    public string id;
    public string state;
  }
}
