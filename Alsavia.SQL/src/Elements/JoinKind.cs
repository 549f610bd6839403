/*
 * Four join kinds, declared in the order Inner, Left, Right, Full.
 */
namespace Alsavia.SQL.Elements {
   public enum JoinKind {
      Inner,
      Left,
      Right,
      Full
   }
}
