/*
 * Drives timed animations: a Tween chains parts that play one after another, each fed a 0-to-1
 * progress value. TweenManager advances every started tween by the frame time and drops a tween
 * once its last part has finished.
 */
namespace LDViewport;

public class Tween
{
    public class TweenPart
    {
        public float DurationSec;
        public Action<float> InterpolationFn = ds => { };
    }
    public static Tween Create()
    {
        var tween = new Tween
        {
            CurrentSec = 0,
            Parts = new List<TweenPart>()
        };
        return tween;
    }

    public Tween Interpolate(float durationSec, Action<float> interpolationFn)
    {
        var part = new TweenPart
        {
            DurationSec = durationSec,
            InterpolationFn = interpolationFn
        };

        Parts.Add(part);
        return this;
    }
    public float CurrentSec = 0;
    public List<TweenPart> Parts = new();
}

public class TweenManager
{
    public HashSet<Tween> Tweens = new();

    /// <summary>
    /// Restarting a tween already in the set only resets its clock, since the HashSet keeps a
    /// single entry.
    /// </summary>
    public void Start(Tween tween)
    {
        tween.CurrentSec = 0;
        Tweens.Add(tween);
    }

    public bool SkipAnimations { get; internal set; } = false;

    public void Update(float deltaSec)
    {
        var doneTweens = new List<Tween>();
        if (SkipAnimations)
        {
            // An infinite step pushes every tween past its last part, so each part receives 1 and
            // all tweens finish in this update.
            deltaSec = float.PositiveInfinity;
        }

        foreach (var t in Tweens)
        {
            var done = _updateTween(t, deltaSec);
            if (done)
            {
                doneTweens.Add(t);
            }
        }

        // Removal waits until here because changing the HashSet while enumerating it throws.
        foreach (var tween in doneTweens)
        {
            Tweens.Remove(tween);
        }
    }

    private bool _updateTween(Tween tween, float deltaSec)
    {
        tween.CurrentSec += deltaSec;

        float currentTarget = 0;
        // Progress is recomputed from the start on every update. For example, parts of 1 s and 2 s
        // at CurrentSec 1.5 call the first part with 1 and the second with (1.5 - 1) / 2 = 0.25.
        foreach (var part in tween.Parts)
        {
            float targetTime = currentTarget + part.DurationSec;
            // The upper bound is strict: a time exactly on a part's end, or a zero-length part, falls
            // through and that part gets only the call with 1.
            if (tween.CurrentSec >= currentTarget && tween.CurrentSec < targetTime)
            {
                float alpha = (tween.CurrentSec - currentTarget) / part.DurationSec;
                part.InterpolationFn(alpha);
                return false;
            }

            currentTarget += part.DurationSec;
            part.InterpolationFn(1); //Make sure to complete the interpolation.
        }

        return true; //We're done
    }
}
