using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RENRORIX;

public class TextEnhancementData
{
    // Text Rendering Enhancement Helpers
    // Public properties for the final, ready-to-use rendering vectors
    public Vector2 TextEnhancementDownScale { get; private set; }
    public Vector2 FinalEnhancedOrigin;
    public Vector2 FinalEnhancedScale;

    private RENRORIXGameEngine _Engine;
    
    // Store the last values we've been given so the render vectors can be recalculated later
    private Vector2 _LastKnownComponentOrigin = new Vector2(0.5f);
    private Vector2 _LastKnownComponentScale = Vector2.One;

    // SCALE ENHANCEMENT FORCING
    /// <summary>
    /// If this value is higher than 1 then it is the higher enhancement multiple value that will be used,
    /// otherwise the Engine's ScaleWidth/ScaleHeight values will be used as normal.
    /// </summary>
    private float? _ForcedTextEnhancementMultiple = null;

    private const float _MAX_FORCED_ENHANCEMENT_MULTIPLE = 3.0f; // We want to stop peeps over-doing things

    public TextEnhancementData(RENRORIXGameEngine engine)
    {
        _Engine = engine;
        CalculateTextEnhancementDownScale();
    }

    /// <summary>
    /// The result is the larger of the forced multiple and the engine scale on each axis, at least
    /// 1, then the smaller axis is used for both. Example: ScaleWidth 1.5, ScaleHeight 2.0, no
    /// forced multiple gives 1.5 on both; with a forced 2.5 it gives 2.5 on both.
    /// </summary>
    private void CalculateTextEnhancementDownScale()
    {
        // With no engine the down scale stays at zero, which RecalculateRenderVectors treats as
        // "leave the vectors unchanged".
        if (_Engine != null)
        {
            if (_ForcedTextEnhancementMultiple != null && _ForcedTextEnhancementMultiple.HasValue)
            {
                float xEnh = _ForcedTextEnhancementMultiple.Value <= _Engine.ScaleWidth
                    ? _Engine.ScaleWidth
                    : _ForcedTextEnhancementMultiple.Value;

                float yEnh = _ForcedTextEnhancementMultiple.Value <= _Engine.ScaleHeight
                    ? _Engine.ScaleHeight
                    : _ForcedTextEnhancementMultiple.Value;

                TextEnhancementDownScale = new Vector2(xEnh, yEnh);
            }
            else
            {
                TextEnhancementDownScale = new Vector2(_Engine.ScaleWidth, _Engine.ScaleHeight);
            }

            // Never shrink below 1, so a screen scale under 1 does not enlarge the text.
            if (TextEnhancementDownScale.X < 1f)
            {
                TextEnhancementDownScale = new Vector2(1f, TextEnhancementDownScale.Y);
            }

            if (TextEnhancementDownScale.Y < 1f)
            {
                TextEnhancementDownScale = new Vector2(TextEnhancementDownScale.X, 1f);
            }

            // Forcefully make the scale the same for both X and Y otherwise the final render result will look weird
            if (TextEnhancementDownScale.X != TextEnhancementDownScale.Y)
            {
                if (TextEnhancementDownScale.X < TextEnhancementDownScale.Y)
                {
                    TextEnhancementDownScale = new Vector2(TextEnhancementDownScale.X);
                }
                else
                {
                    TextEnhancementDownScale = new Vector2(TextEnhancementDownScale.Y);
                }
            }
        }
    }

    public void SetForcedScaleEnhancement(float multiple)
    {
        // A value of 1 or less clears the forcing; anything above the cap is reduced to 3.
        if (multiple <= 1)
        {
            _ForcedTextEnhancementMultiple = null;
        }
        else
        {
            if (multiple > _MAX_FORCED_ENHANCEMENT_MULTIPLE)
            {
                multiple = _MAX_FORCED_ENHANCEMENT_MULTIPLE;
            }

            _ForcedTextEnhancementMultiple = multiple;
        }

        CalculateTextEnhancementDownScale();
        // Reuses the last origin and scale so callers need not pass them again. Before any call
        // these are 0.5 and One.
        RecalculateRenderVectors(_LastKnownComponentOrigin, _LastKnownComponentScale);
    }

    public void RecalculateRenderVectors(Vector2 Origin, Vector2 Scale)
    {
        // Store the values we're given
        _LastKnownComponentOrigin = Origin;
        _LastKnownComponentScale = Scale;

        // Guards against dividing by the zero down scale left when there is no engine.
        if (TextEnhancementDownScale.X != 0 && TextEnhancementDownScale.Y != 0)
        {
            // The origin is scaled up and the scale divided by the same factor. Example: down
            // scale 2 turns origin 0.5 into 1 and scale 1 into 0.5.
            FinalEnhancedOrigin = (_LastKnownComponentOrigin * TextEnhancementDownScale);
            FinalEnhancedScale = (_LastKnownComponentScale / TextEnhancementDownScale);
        }
        else
        {
            FinalEnhancedOrigin = _LastKnownComponentOrigin;
            FinalEnhancedScale = _LastKnownComponentScale;
        }
    }
}
