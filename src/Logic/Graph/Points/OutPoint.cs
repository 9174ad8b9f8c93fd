/*
 * Marks a connection point as an output; adds no members to ConnectionPoint.
 */
namespace Logic.Graph.Points {
  public class OutPoint : ConnectionPoint {
   }
}
