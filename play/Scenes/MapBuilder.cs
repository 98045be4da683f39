/*
 * Builds the level map root with its background sprite, one button per level under a Levels child,
 * a cloud and a hiding bunny, and returns it inactive. The background, the camera and the levels
 * raycaster are handed to MapScroller, and the cloud also gets the camera, so the map scrolls with
 * the scene's main camera.
 */
using System.Linq;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// The level map: a tall world-space sprite scrolled by the main camera, one button a level
    /// (collider, state icon, digits) read by MapLevelButtonsRaycaster, clouds and a hiding bunny.
    /// It stays inactive until the level-selection window shows it.
    /// </summary>
    public static class MapBuilder
    {
        /// <summary>
        /// Vertical gap in world units between consecutive level buttons; it also sizes the
        /// background's height.
        /// </summary>
        public const float BUTTON_STEP = 2f;
        const float FIRST_BUTTON_Y = -7f;

        public static GameObject Build(Camera camera)
        {
            GameObject map = Ui.Root("LevelSelectionMap");
            // A 540 px wide sprite fills the view's width at scale 1 (MapScroller.Awake).
            SpriteRenderer background = map.Add<SpriteRenderer>();
            background.sprite = Ui.Sprite("map_background");
            background.sprite.rect = new Rect(0f, 0f, 540f, 540f);
            // Height is two units per level plus 20 spare; for 50 levels that is 50 * 2 + 20 = 120
            // units.
            background.size = new Vector2(10.8f, Consts.LEVELS_COUNT * BUTTON_STEP + 20f);

            GameObject levels = map.Child("Levels");
            var raycaster = levels.Add<MapLevelButtonsRaycaster>();
            map.Add<MapScroller>(s => { s.ScrollCamera = camera; s.MapSprite = background; s.MapLevelsController = raycaster; });

            GameObject effect = Ui.Prefab("ActiveLevelEffect");
            effect.Add<MapActiveLevelButtonEffect>().GlowCircle = Ui.Renderer("Glow", effect.transform).gameObject;
            GameObject sunburst = Ui.Prefab("Sunburst");
            Sprite[] icons = { Ui.Sprite("map_level_active"), Ui.Sprite("map_level_locked"), Ui.Sprite("map_level_passed") };
            Sprite[] digits = Ui.Sprites("digit_", 10);

            for (int i = 0; i < Consts.LEVELS_COUNT; i++) {
                // Buttons wind up the map, one step higher per level.
                GameObject go = levels.Child("MapLevel" + (i + 1), (i % 4 < 2 ? -1f : 1f) * (i % 2 == 0 ? 1.5f : 3f), FIRST_BUTTON_Y + i * BUTTON_STEP);
                // The raycaster hits this collider; with no Button on these objects, Host's click
                // command taps their screen position instead.
                go.Add<BoxCollider2D>().size = new Vector2(1.4f, 1.4f);
                var button = go.Add<MapLevelButton>();
                button.ButtonSprite = go.Add<SpriteRenderer>();
                button.StateIcons = icons;
                button.ActiveButtonEffectPrefab = effect;
                button.SunburstPrefab = sunburst;
                GameObject number = go.Child("Number");
                button.LevelNumberDigits = number.Add<MapLevelNumber>(n => {
                    n.DigitSprites = digits;
                    // Three digits 0.46 apart, sharing the one set of digit sprites.
                    n.Digits = Enumerable.Range(0, 3).Select(d => Ui.Renderer("Digit" + d, number.transform, "digit_0", d * 0.46f)).ToArray();
                });
            }

            GameObject cloud = map.Child("Cloud", 2f, 10f);
            cloud.Add<MapLevelsCloud>(c => {
                c.Camera = camera;
                c.Cloud = Ui.Renderer("CloudSprite", cloud.transform, "map_cloud").gameObject;
                c.Shadow = Ui.Renderer("Shadow", cloud.transform, "map_cloud_shadow").gameObject;
            });
            GameObject bunny = map.Child("HidingBunny", -4f, 4f);
            Ui.Renderer("Bunny", bunny.transform, "map_bunny");
            bunny.Add<SpriteRenderer>().sprite = Ui.Sprite("map_bush");
            bunny.Add<MapHidingBunnie>().HideDelta = new Vector3(0f, -0.6f, 0f);

            map.SetActive(false);
            return map;
        }
    }
}
