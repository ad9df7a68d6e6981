/*
 * Declares option enums for rounding direction, calibration axis, joint placement and stagger
 * pattern.
 */
namespace LayoutHelper.Layout;

public enum RoundMode { None, Up, Down, Nearest }
public enum CalibrationAxis { X, Y }
public enum JointLayoutMode { FromStart, FromEnd, Equal, Center }
public enum StaggerPattern { Stack, Running }
