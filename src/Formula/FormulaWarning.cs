namespace LayoutHelper.Layout.Formula {

/// <summary>A warning gathered while evaluating a formula.</summary>
public sealed class FormulaWarning {
  public FormulaWarning(string message) { Message = message; }
  public string Message { get; }
}

/// <summary>The index into the source text where evaluation failed (FormulaException.SourceIndex).</summary>
public sealed class FormulaPosition {
  public FormulaPosition(int sourceIndex) { SourceIndex = sourceIndex; }
  public int SourceIndex { get; }
}

}
