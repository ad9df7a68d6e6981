namespace LayoutHelper.Layout.Formula {

public static class FormulaEvaluator {
  /// <summary>
  /// Turns the full-width forms U+FF01–U+FF5E into their ASCII counterparts and the ideographic
  /// space U+3000 into a space; other characters stay as they are.
  /// </summary>
  public static string NormalizeFullWidth(string text) {
    var chars = text.ToCharArray();
    for (int i = 0; i < chars.Length; i++) {
      if (chars[i] >= '\uFF01' && chars[i] <= '\uFF5E') chars[i] = (char)(chars[i] - 0xFEE0);
      else if (chars[i] == '\u3000') chars[i] = ' ';
    }
    return new string(chars);
  }
}

}
