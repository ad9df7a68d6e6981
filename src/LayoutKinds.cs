/*
 * Declares enums for layout kind, surface part and piece kind; each defaults to its first member.
 */
namespace LayoutHelper.Layout;

public enum LayoutKind { Panel, Tile, Roll, Sheet, JointOnly }

public enum SurfacePart { Floor, Wall, Ceiling, Other, Beam }

public enum PieceKind { Full, Cut, Irregular }
