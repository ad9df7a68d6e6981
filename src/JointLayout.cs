namespace LayoutHelper.Layout;

/// <summary>
/// Расчёт позиций стыков настила вдоль продольной балки.
/// Раскладка считается арифметикой по шагу, без пересечений.
/// </summary>
public static class JointLayout
{
    /// <summary>Наименьший принимаемый шаг; меньше — это не шаг настилов, значит не задан, мм.</summary>
    public const double MinPitch = 100.0;

    /// <summary>Предохранитель от случайно введённого крошечного шага.</summary>
    public const int MaxCount = 500;

    /// <summary>Стык ложится строго на точку по шагу — два ближе 5 мм разделять не обязательно.</summary>
    public const double DuplicateMm = 5.0;

    /// <summary>Рабочий диапазон с отступами по краям, мм.</summary>
    public static (double lo, double hi) Inset(double lo, double hi, double marginStart, double marginEnd)
    {
        // Swapping makes the range valid whichever end is given first.
        if (hi < lo) (lo, hi) = (hi, lo);
        double a = lo + Math.Max(0, marginStart);
        double b = hi - Math.Max(0, marginEnd);
        // When the margins overlap, the range shrinks to the single point a, which Positions then
        // rejects as too short.
        return b > a ? (a, b) : (a, a);
    }

    /// <summary>
    /// <paramref name="includeEnds"/> добавляет в список и сами границы рабочего диапазона.
    /// </summary>
    public static List<double> Positions(double lo, double hi, double pitch, JointLayoutMode mode, bool includeEnds,
        double marginStart = 0, double marginEnd = 0)
    {
        (lo, hi) = Inset(lo, hi, marginStart, marginEnd);
        var list = new List<double>();
        double length = hi - lo;
        // A range under 1 mm or a pitch below MinPitch gives no joints at all, even when
        // includeEnds is set.
        if (length < 1.0 || pitch < MinPitch) return list;

        switch (mode)
        {
            case JointLayoutMode.FromStart:
                // The 1 mm slack keeps a joint from landing right on the far end; for 0..1000 at
                // pitch 500 the only joint is 500.
                for (double d = lo + pitch; d < hi - 1.0 && list.Count < MaxCount; d += pitch)
                    list.Add(d);
                break;

            case JointLayoutMode.FromEnd:
                for (double d = hi - pitch; d > lo + 1.0 && list.Count < MaxCount; d -= pitch)
                    list.Add(d);
                // Built from the end backwards, then reversed so the list is still ascending.
                list.Reverse();
                break;

            case JointLayoutMode.Equal:
            {
                int segments = EqualSegments(length, pitch);
                double step = length / segments;
                for (int i = 1; i < segments; i++)
                    list.Add(lo + step * i);
                break;
            }

            case JointLayoutMode.Center:
            {
                double center = (lo + hi) / 2;
                list.Add(center);
                // Шаг отсчитывается от центра.
                for (int k = 1; list.Count < MaxCount; k++)
                {
                    double left = center - pitch * k;
                    double right = center + pitch * k;
                    // Stops only once both sides are past the ends. Steps past one end are then
                    // skipped while the other side goes on.
                    if (left <= lo + 1.0 && right >= hi - 1.0) break;
                    if (left > lo + 1.0) list.Add(left);
                    if (right < hi - 1.0) list.Add(right);
                }
                // Left and right steps are added alternately, so the list has to be sorted.
                list.Sort();
                break;
            }
        }

        if (includeEnds)
        {
            list.Insert(0, lo);
            list.Add(hi);
        }
        return list;
    }

    /// <summary>Фактический шаг, мм. Для равных частей — не тот, что задан, а тот, что получится.</summary>
    public static double Spacing(double lo, double hi, double pitch, JointLayoutMode mode,
        double marginStart = 0, double marginEnd = 0)
    {
        var (ilo, ihi) = Inset(lo, hi, marginStart, marginEnd);
        double length = ihi - ilo;
        // Outside Equal mode, or when Positions makes no joints because of the pitch, the given
        // pitch is returned as is.
        if (mode != JointLayoutMode.Equal || pitch < MinPitch) return pitch;
        return length / EqualSegments(length, pitch);
    }

    /// <summary>Столько отрезков, чтобы шаг не превышал указанный, но не больше <see cref="MaxCount"/>.</summary>
    private static int EqualSegments(double length, double pitch)
    {
        int segments = Math.Max(1, (int)Math.Ceiling(length / pitch - 1e-9));
        return Math.Min(segments, MaxCount);
    }
}
