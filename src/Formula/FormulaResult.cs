/*
 * Immutable formula result built only through the Ok and Error factories, carrying the cleaned
 * formula and warnings either way; FormulaException pairs a message with a source index.
 */
using System.Collections.Generic;

namespace LayoutHelper.Layout.Formula {

public sealed class FormulaResult {
  /// <summary>
  /// Private, so results come only from the factories, which keep Success consistent with
  /// ErrorMessage and ErrorPosition.
  /// </summary>
  private FormulaResult(
    bool success, decimal value, string cleanFormula,
    IReadOnlyList<FormulaWarning> warnings, string? errorMessage, FormulaPosition? errorPosition) {
    Success = success; Value = value; CleanFormula = cleanFormula;
    Warnings = warnings; ErrorMessage = errorMessage; ErrorPosition = errorPosition;
  }

  public bool Success { get; }
  public decimal Value { get; }
  public string CleanFormula { get; }
  public IReadOnlyList<FormulaWarning> Warnings { get; }
  public string? ErrorMessage { get; }
  public FormulaPosition? ErrorPosition { get; }
  /// <summary>
  /// Reads Warnings.Count, so Warnings must not be null.
  /// </summary>
  public bool HasWarnings { get { return Warnings.Count > 0; } }

  internal static FormulaResult Ok(decimal value, string clean, IReadOnlyList<FormulaWarning> warnings) {
    return new FormulaResult(true, value, clean, warnings, null, null);
  }
  internal static FormulaResult Error(string message, FormulaPosition? position,
      string clean, IReadOnlyList<FormulaWarning> warnings) {
    // Failures report a Value of 0m, so check Success before trusting Value.
    return new FormulaResult(false, 0m, clean, warnings, message, position);
  }
}

internal sealed class FormulaException : System.Exception {
  public FormulaException(string message, int sourceIndex) : base(message) { SourceIndex = sourceIndex; }
  public int SourceIndex { get; }
}

}
