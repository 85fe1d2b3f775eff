/*
 * Draws a small FPS counter at the bottom right and the build info line along the bottom of the
 * screen. It draws only after Construct has supplied a PlatformMain whose DebugManager reports a
 * launch type other than Prod.
 */
using Assets.Platform.WebApi.Core;
using UniRx;
using UnityEngine;


namespace Assets.Platform.DebugMode
{
    public class DebugDisplay : MonoBehaviour
    {
        private float deltaTime = 0.0f;
        private PlatformMain  platformMain;

        public void Construct(PlatformMain platformMain)
        {
            this.platformMain = platformMain;
           
        }

       
        private void Update()
        { 
            // Keeps a running average of the frame time that moves a tenth of the way toward each
            // new frame's time: at a steady 0.020 s it settles at 0.020, shown as "50.0 fps".
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        }

        void OnGUI()
        {
            if(platformMain != null && !Equals(platformMain.DebugManager, null))
            if (platformMain.DebugManager.CurrentLaunchType != ELaunchType.Prod)
            {
                int w = Screen.width, h = Screen.height;
                GUIStyle style = new GUIStyle();
                // Sizes use integer division on pixel sizes: at 1920x1080 the label starts at x
                // 1645 and 24 px above the bottom, with a 21 px font.
                Rect rect = new Rect(6 * w / 7, h - (h * 2 / 90), w, h * 2 / 100);
                style.alignment = TextAnchor.UpperLeft;
                style.fontSize = h * 2 / 100;
                style.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
                float fps = 1.0f / deltaTime;
                string text = string.Format("{0:0.0} fps", fps);
                GUI.Label(rect, text, style);

                rect = new Rect(0, h - (h * 2 / 100), w, h * 2 / 120);
                style.alignment = TextAnchor.LowerLeft;
                style.fontSize = (h * 2 / 120);
                style.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
                GUI.Label(rect, platformMain.DebugManager.BuildInfo, style);
            }
        }
    }
}
