namespace LayoutHelper.Layout;

/// <summary>
/// 상세 내역서의 한 라인 — 수식 결과(Result) × 보정계수(C1 × C2).
/// • 면적  : FormulaTarget.Area (좌표 기하 / LengthExpr)
/// • 단경  : FormulaTarget.Perimeter
/// • 입력수식: 고객 자연어 수식
/// • 계산정리: expression + C1 옵션
/// • 리스트  : 직접 입력
/// • 견적서  : <see cref="LayoutMaterialName"/> 로 자재 매칭 (Qty 미사용)
///
/// 모든 항목이 [건축] / [<see cref="Trade"/>] → [<see cref="Category"/>] → [<see cref="Name"/>] 3-level
/// 또는 단순 [건축] → [Name] 으로 정규화됨.
/// </summary>
public sealed class LayoutDetailLine
{
    /// <summary>이 라인을 만든 스냅샷 런의 BuildingId (null 이면 전체 런).</summary>
    public Guid? BuildingId { get; set; }

    /// <summary>이 라인을 만든 스냅샷 런의 StoreyId (null 이면 전체 런).</summary>
    public Guid? StoreyId { get; set; }
    /// <summary>
    /// Null when the line is tied to no surface, as with a directly entered list row.
    /// </summary>
    public Guid? SurfaceId { get; set; }
    /// <summary>
    /// Layer and material ids are non-nullable, so an unset value stays Guid.Empty rather than
    /// null.
    /// </summary>
    public Guid LayerId { get; set; }
    public Guid MaterialId { get; set; }
    /// <summary>
    /// Raw formula result before correction. Quantity multiplies it by both factors, so a factor
    /// left at 0 gives a zero quantity, not an unchanged one; use 1.0 for none.
    /// </summary>
    public double Result { get; set; }
    /// <summary>표시 순서. 0 또는 음수면 미지정 → 기존 순서 유지.</summary>
    public int Order { get; set; }

    /// <summary>Result × Coefficient1 × Coefficient2.</summary>
    public double Quantity => Result * Coefficient1 * Coefficient2;

    /// <summary>트리의 위치 path — 표면 번호. 예) "#3".</summary>
    public string SurfaceName { get; set; } = "";
    /// <summary>표준단가 매칭 우선 키워드(빈 문자열이면 <see cref="Name"/> 사용). 미리보기: <c>MaterialName1[단가=Name]</c>.</summary>
    public string LayoutMaterialName { get; set; } = "";
    /// <summary>[raw sticky tag] → 정규화된 trade. 예) "건축".</summary>
    public string Trade { get; set; } = "";
    /// <summary>[raw] → 정규화된 category. 예) "석축". 2-level 자재의 경우 = name 과 동일.</summary>
    public string Category { get; set; } = "";
    /// <summary>최종 leaf 항목명. 예) "마구리".</summary>
    public string Name { get; set; } = "";
    /// <summary>원시 수식(표시용, 예: "Span/305.5").</summary>
    public string Formula { get; set; } = "";
    /// <summary>표시용 정리 수식(입력수식 명칭: I01/I02/D1, 미리보기: MaterialName1[단가=Name]).</summary>
    public string FormulaClean { get; set; } = "";
    /// <summary>단위 명칭(m·m²·m³·EA). 매칭 실패 시 "".</summary>
    public string UnitName { get; set; } = "";
    /// <summary>보정계수 1 — 없으면 1.0.</summary>
    public double Coefficient1 { get; set; } = 1.0;
    /// <summary>보정계수 2 — 없으면 1.0.</summary>
    public double Coefficient2 { get; set; } = 1.0;

    /// <summary>사용자 메모(견적서 비고 등, 계산·분류에는 사용하지 않음).</summary>
    public string Memo { get; set; } = "";

    /// <summary>
    /// Shows the same three factors as Quantity, not the product: a line with Result 12.5,
    /// Coefficient1 1.1 and Coefficient2 2 still prints 12.5 ×1.1×2, while Quantity is 27.5.
    /// </summary>
    public override string ToString() =>
        $"{Trade}/{Category} {Name} {Formula}={Qty.Format(Result)} ×{Qty.Format(Coefficient1)}×{Qty.Format(Coefficient2)}";
}
