/*
 * Declares an edge classification enum whose default value, None, is its first member.
 */
namespace LayoutHelper.Layout;

public enum EdgeKind { None, OutsideCorner, InsideCorner, Trim }
