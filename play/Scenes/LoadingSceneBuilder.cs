/*
 * Builds the loading scene's camera and a canvas holding a progress slider and text, both handed
 * to the LoadingScene component on that canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>The loading scene: a camera, a canvas with the progress bar and text, and LoadingScene.</summary>
    public static class LoadingSceneBuilder
    {
        /// <summary>
        /// Static so Host.Start can poll the text each frame; the field still holds the last text
        /// after the scene is left.
        /// </summary>
        public static Text ProgressText;

        public static void Build()
        {
            GameObject camera = Ui.Root("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.Add<Camera>().orthographicSize = 9.6f;

            GameObject canvas = Ui.Root("Canvas", true);
            // 540, 960 is half of the 1080 by 1920 resolution Host.Start sets, which centres the
            // canvas.
            canvas.transform.position = new Vector3(540f, 960f, 0f);
            canvas.Add<Canvas>();
            Slider progress = canvas.RectChild("Progress", 0f, -600f, 800f, 40f).Add<Slider>();
            ProgressText = Ui.Text("ProgressText", canvas.transform, "", 0f, -520f);
            canvas.Add<LoadingScene>(l => { l.Progress = progress; l.ProgressText = ProgressText; });
        }
    }
}
