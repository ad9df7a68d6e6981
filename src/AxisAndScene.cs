/*
 * Declares enums for choosing an axis base position and a beam face role.
 */
namespace LayoutHelper.Layout;

public enum AxisBaseMode { FromStart, FromEnd, CenterJoint, CenterPiece, Point }

public enum BeamFaceRole { Bottom, Side, Side2 }
