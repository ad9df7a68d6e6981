/*
 * Checks BaseExpression: Validate says whether a base-quantity expression is usable and, if not,
 * which fault it names, and SymbolsIn lists the symbols an expression uses.
 */
namespace LayoutHelper.Layout.Tests;

public class BaseExpressionTests
{
    [Theory]
    [InlineData("（Lv+Lo）×2÷1.5", null)]
    [InlineData("N+＊1.05", "「＊」は基礎数量の式に使えません。")]
    [InlineData(" ", "基礎数量が空です。")]
    [InlineData("Nx+1", "「Nx」は使えない記号です。")]
    [InlineData("(A+Lv", "カッコが閉じていません。")]
    [InlineData("A+", "式が途中で終わっています。")]
    [InlineData("A 1", "「1」は基礎数量の式に使えません。")]
    [InlineData("1.2.3", "「1.2.3」を数値として読めません。")]
    public void Validate_NamesTheFaultInAFieldsExpression(string expression, string? error)
    {
        // Validate returns true exactly for the cases with no expected message, and then leaves
        // the message null.
        Assert.Equal(error is null, BaseExpression.Validate(expression, out var message));
        Assert.Equal(error, message);
    }

    [Fact]
    public void Validate_TakesItsOwnSymbolsAndSymbolsInListsThemOnce()
    {
        Assert.True(BaseExpression.Validate("H*2", ["H"], out _));
        Assert.False(BaseExpression.Validate("A", ["H"], out _));
        // Lv is listed once though it appears twice, and A1 counts though it is bracketed.
        Assert.Equal(["Lv", "Lo", "A1"], BaseExpression.SymbolsIn("Lv+Lo*2+Lv-(A1)"));
        Assert.Empty(BaseExpression.SymbolsIn(""));
    }
}
