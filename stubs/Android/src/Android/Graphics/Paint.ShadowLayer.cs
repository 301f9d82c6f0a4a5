// Stand-in for Android.Graphics.Paint.SetShadowLayer: the shadow drawn under text; a radius of 0 removes it.
namespace Android.Graphics
{
    public partial class Paint
    {
        public float ShadowLayerRadius { get; private set; }
        public float ShadowLayerDx { get; private set; }
        public float ShadowLayerDy { get; private set; }
        public Color ShadowLayerColor { get; private set; }

        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor)
        {
            ShadowLayerRadius = radius;
            ShadowLayerDx = radius > 0 ? dx : 0;
            ShadowLayerDy = radius > 0 ? dy : 0;
            ShadowLayerColor = radius > 0 ? shadowColor : Color.Transparent;
        }
    }
}
