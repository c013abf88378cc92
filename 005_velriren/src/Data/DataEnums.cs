/*
 * Shared enums; RECORD is an alias with the same value as GROUP.
 */
namespace VelriRen.Data {

  public enum BooleanOp {
    Equals, NotEquals, Greater, Less, LessEq, GreaterEq
  }

  public enum DataNodeType {
    NONE, GROUP, VALUE,
    RECORD = GROUP
  }
}
