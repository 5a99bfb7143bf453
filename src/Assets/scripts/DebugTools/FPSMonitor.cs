/*
 * On-screen frame-rate graph and readout. ToolAction toggles the object, so Update only runs while
 * it is shown. Start sizes a texture with framesWindow samples across and one row per frame-rate
 * value up to the target. Each Update shifts the sample window left, appends the newest frame
 * rate, and redraws the texture. It also refreshes a label showing the lowest recent value and the
 * allocated-memory figure.
 */
using UnityEngine;
using UnityEngine.Profiling;

namespace Assets.Scripts.DebugTools
{
    public class FPSMonitor : BaseDebugTool
    {
        public int framesWindow;
        public UILabel currentLabel;
        public UITexture graph;
        public UILabel memoryUsage;

        private Texture2D graphTexture;
        private int targetFPS;
        private int[] fpsArray;
        Color[] colors;
        Color baseColor = new Color(1, 1, 1, 0.3f);
        int texWidth;

        private int currentLowestFps = int.MaxValue;
        private float currentLowestFpsTime;
        public float lowestFpsTime = 0.25f;
        protected override void ToolAction()
        {
            gameObject.SetActive(!gameObject.activeSelf);
            CompleteAction();
        }

        protected void Start()
        {
            // Samples sit on even columns and odd columns hold connectors between neighbours. For
            // framesWindow = 3 this gives width 5, with samples in columns 0, 2 and 4 and
            // connectors in columns 1 and 3. The target frame rate is captured once, here, as the
            // texture height.
            texWidth = framesWindow * 2 - 1;
            targetFPS = Application.targetFrameRate;
            graphTexture = new Texture2D(texWidth, targetFPS, TextureFormat.ARGB32, false);
            graphTexture.wrapMode = TextureWrapMode.Clamp;
            graphTexture.filterMode = FilterMode.Point;

            colors = new Color[texWidth * targetFPS];

            for (int i = 0; i < targetFPS; i++)
            {
                for (int j = 0; j < texWidth; j++)
                {
                    colors[i * texWidth + j] = baseColor;
                }
            }


            graphTexture.SetPixels(colors);
            fpsArray = new int[framesWindow];
            // Every sample starts on the top row (target - 1), so the graph begins flat at full
            // speed.
            for (int i = 0; i < framesWindow; i++)
                fpsArray[i] = targetFPS - 1;

            graphTexture.Apply();
            graph.mainTexture = graphTexture;
        }

        void Update()
        {
            for (int i = 0; i < framesWindow - 1; i++)
            {
                fpsArray[i] = fpsArray[i + 1];
            }

            // The clamp keeps the value a valid row index. For example, with a target of 30 and a
            // delta of 0.025 s, 1/delta is 40, which is clamped to 29.
            fpsArray[framesWindow - 1] = Mathf.Clamp(Mathf.FloorToInt(1 / Time.unscaledDeltaTime), 0, targetFPS - 1);

            // The whole texture is repainted to the background colour before the current samples
            // are drawn.
            for (int i = 0; i < texWidth; i++)
            {
                for (int j = 0; j < targetFPS; j++)
                {
                    colors[j * texWidth + i] = baseColor;
                }
            }

            float t;
            for (int i = 0; i < framesWindow - 1; i++)
            {
                // t runs from 0 to just under 1, so colours shade from red at 0 fps towards green
                // near the target.
                t = (float)fpsArray[i] / (float)targetFPS;
                    colors[fpsArray[i] * texWidth + i * 2] = new Color(1 - t, t, 0);

                    int min;
                    int max;
                    if (fpsArray[i] < fpsArray[i + 1])
                    {
                        min = fpsArray[i];
                        max = fpsArray[i + 1];
                    }
                    else
                    {
                        min = fpsArray[i + 1];
                        max = fpsArray[i];
                    }

                    // This fills the odd column between two samples across every row from the
                    // lower to the higher value, so a drop draws as a continuous vertical line.
                    for (int j = min; j <= max; j++)
                    {
                        t = (float)j / (float)targetFPS;
                        colors[j * texWidth + (i + 1) * 2 - 1] = new Color(1 - t, t, 0);
                    }
            }

            t = (float)fpsArray[framesWindow - 1] / (float)targetFPS;
            // The loop above stops one sample short, so the newest sample is drawn here in the
            // last column, 2 × (framesWindow - 1).
            colors[fpsArray[framesWindow - 1] * texWidth + texWidth - 1] = new Color(1 - t, t, 0);

            graphTexture.SetPixels(colors);
            graphTexture.Apply();

            // The label holds the lowest value seen until lowestFpsTime seconds pass without a new
            // low. Then it takes the current value and starts a new window. Its colour reuses t
            // from the newest sample.
            currentLowestFpsTime += Time.unscaledDeltaTime;
            if (currentLowestFps > fpsArray[framesWindow - 1])
            {
                currentLowestFps = fpsArray[framesWindow - 1];
                currentLowestFpsTime = 0;
                currentLabel.text = currentLowestFps.ToString();
                currentLabel.color = new Color(1 - t, t, 0);
            }
            else if (currentLowestFpsTime >= lowestFpsTime)
            {
                currentLowestFps = fpsArray[framesWindow - 1];
                currentLowestFpsTime = 0;
                currentLabel.text = currentLowestFps.ToString();
                currentLabel.color = new Color(1 - t, t, 0);
            }

            long bytes = Profiler.GetTotalAllocatedMemoryLong();
            // The division is done in long arithmetic before the conversion to float, so the
            // figure is truncated to whole megabytes; 1.5 MB shows as 1.
            float mbytes = bytes / (1024 * 1024);
            if(memoryUsage != null)
                memoryUsage.text = mbytes.ToString() + " Mb";
 
        }
    }
}
