namespace LayoutHelper.Layout;

// ════════════════════════════════════════════════════════════════════
//  입면도 참조 모델
//  전부 mm 단위. Page 는 y-up (바닥이 기준선, 위로 HeightMm).
// ════════════════════════════════════════════════════════════════════

/// <summary>
/// LayoutQuantity 전용 입면뷰 페이지.
/// 단위: mm.
/// </summary>
public sealed record ElevationPage(
    double WidthPt,      // mm
    double HeightPt,     // mm
    double MmPerPoint,
    double BaseY,        // 기준선 절대 Y (mm)
    List<ElevationWall> Walls,
    List<Pt[]> Rects,    // 형틀 등 추가 사각형
    int Scale);
