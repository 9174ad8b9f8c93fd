/*
 * Marks a connection point as an input; adds no members to ConnectionPoint.
 */
namespace Logic.Graph.Points {
  public class InPoint : ConnectionPoint {
  }
}
