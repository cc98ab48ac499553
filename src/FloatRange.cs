/// <summary>
/// A float range: Ratio maps a value into 0..1 (clamped), Evaluate maps 0..1 back into the range.
/// </summary>
public struct FloatRange
{
    public float min;
    public float max;

    public FloatRange(float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    public float Ratio(float value)
    {
        if (max == min)
        {
            return value >= max ? 1f : 0f;
        }
        float tRatio = (value - min) / (max - min);
        return tRatio < 0f ? 0f : (tRatio > 1f ? 1f : tRatio);
    }

    public float Evaluate(float ratio)
    {
        return min + (max - min) * ratio;
    }

    public float EvaluateReversed(float ratio)
    {
        return Evaluate(1f - ratio);
    }
}
