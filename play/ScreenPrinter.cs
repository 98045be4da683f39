/*
 * Turns the running game's state into plain text, read from GameManager.Instance and
 * GameSceneBuilder. Show writes a header with the current menu and the player's counters, then
 * each active UI set, the map's level states grouped into runs, the board when a game is in view,
 * the open windows ordered bottom to top, and any tutorial popup or forced drag. Contents and Walk
 * go depth-first through active objects and turn buttons, texts and reward icons into tokens.
 * Inside a scroll view only the children whose world rectangles overlap the view are walked, which
 * uses Overlaps, Center and Size. Board prints the grid with its top row first, using one code per
 * chip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MELDENEX;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Prints the screen as text: UI set, open windows with their texts and buttons, the map, the
    /// board grid, the queue pair and the player's counters.
    /// </summary>
    public static class ScreenPrinter
    {
        public static string Show()
        {
            var sb = new StringBuilder();
            GameManager gm = GameManager.Instance;
            // The early return means nothing below can read a missing manager or player.
            if (gm == null || gm.Player == null) return "(game scene not loaded)\n";
            UserData p = gm.Player;
            sb.AppendLine("== " + gm.CurrentMenu + " ==");
            // Booster counts are read by casting the booster enum to an index. The stored level is
            // 0-based and is printed 1-based.
            sb.AppendLine($"lives {p.Lives}  coins {p.PlayerCoins}  boosters swap {p.BoostersAmount[(int)EBoosterType.Swap2]}"
                + $" hammer {p.BoostersAmount[(int)EBoosterType.DestroySelected]} fireworks {p.BoostersAmount[(int)EBoosterType.DestroyRandomX]}"
                + $"  level {p.CurrentLevel + 1}");
            foreach (GameObject set in GameSceneBuilder.UiSets.Where(s => s.activeInHierarchy))
                sb.AppendLine("[" + set.name + "] " + Contents(set));
            if (GameSceneBuilder.Map != null && GameSceneBuilder.Map.activeInHierarchy) sb.AppendLine(MapLine());
            // A board with pieces stays in view behind the loose window.
            if (gm.CurrentMenu == UISetType.LeveledGame || gm.CurrentMenu == UISetType.EndlessGame
                || gm.CurrentMenu == UISetType.Global && gm.Game != null && gm.Game.GetPipesCount() > 0) Board(sb, gm.Game);
            // Windows bottom to top.
            foreach (BaseUIController w in GameSceneBuilder.Windows.Where(w => w != null && w.gameObject.activeInHierarchy).OrderBy(w => w.transform.GetSiblingIndex()))
                sb.AppendLine("window " + w.gameObject.name + ": " + Contents(w.gameObject));
            TutorPopup tutor = gm.Game != null ? gm.Game.GetTutorPopup() : null;
            if (tutor != null && tutor.AGameObject.activeInHierarchy) sb.AppendLine("tutorial: " + Contents(tutor.AGameObject));
            // The drag line is printed only when the target's x falls inside the board width.
            if (TutorPopup.IS_IN_FORCING() && TutorPopup.NEEDED_A.x < GameBoard.WIDTH)
                sb.AppendLine($"tutorial wants: drag {TutorPopup.NEEDED_A.x} {TutorPopup.NEEDED_A.y} {TutorPopup.NEEDED_B.x} {TutorPopup.NEEDED_B.y}");
            return sb.ToString();
        }

        /// <summary>Every active text and button under an object, in hierarchy order.</summary>
        static string Contents(GameObject root)
        {
            var parts = new List<string>();
            Walk(root.transform, parts);
            return string.Join("  ", parts);
        }

        /// <summary>Texts print quoted, buttons in brackets with their caption (the texts under them), sprites of reward icons in angles.</summary>
        static void Walk(Transform t, List<string> parts, bool inButton = false)
        {
            // Checking activeSelf is enough, because an inactive parent already returned before
            // its children were visited.
            if (!t.gameObject.activeSelf) return;
            Button b = t.GetComponent<Button>();
            if (b != null) {
                // The caption joins the button's non-empty active texts, including nested ones,
                // with line breaks flattened to spaces.
                string caption = string.Join(" ", t.GetComponentsInChildren<Text>().Where(x => x.text != "").Select(x => x.text.Replace("\n", " ")));
                // For example, a button named "Play" with caption "Play" prints [Play], and a
                // button named "DailyBoxes" with caption "Prize boxes" prints [DailyBoxes "Prize
                // boxes"].
                string label = caption != "" && caption != t.name ? t.name + " \"" + caption + "\"" : t.name;
                parts.Add("[" + label + (b.IsInteractable() ? "" : " (off)") + "]");
                // Texts below a button are skipped, because its caption already printed them.
                inButton = true;
            }
            Image image = t.GetComponent<Image>();
            if (t.name == "RewardIcon" && image != null && image.sprite != null) parts.Add("<" + image.sprite.name + ">");
            Text text = t.GetComponent<Text>();
            if (text != null && !inButton && !string.IsNullOrEmpty(text.text)) parts.Add("\"" + text.text.Replace("\n", " ") + "\"");
            ScrollRect scroll = t.GetComponent<ScrollRect>();
            for (int i = 0; i < t.childCount; i++) {
                Transform child = t.GetChild(i);
                // Only the content's direct children are tested against the view; a child that
                // passes is walked in full.
                if (scroll != null && child == scroll.content) {
                    // Only what the scroll view shows.
                    for (int j = 0; j < child.childCount; j++)
                        if (Overlaps(child.GetChild(j), t)) Walk(child.GetChild(j), parts, inButton);
                }
                else Walk(child, parts, inButton);
            }
        }

        static bool Overlaps(Transform a, Transform b)
        {
            Vector2 sa = Size(a), sb = Size(b);
            Vector3 d = Center(a, sa) - Center(b, sb);
            // Two boxes count as overlapping only if they overlap by more than half a unit on each
            // axis. For example, two 100-wide boxes whose centres are 99.6 apart give 199.2 < 199,
            // which is false.
            return Mathf.Abs(d.x) * 2f < sa.x + sb.x - 1f && Mathf.Abs(d.y) * 2f < sa.y + sb.y - 1f;
        }

        static Vector3 Center(Transform t, Vector2 size)
        {
            Vector2 pivot = t is RectTransform rt ? rt.pivot : new Vector2(0.5f, 0.5f);
            // The world position is moved from the pivot to the centre. For example, pivot (0, 1)
            // with size (800, 1000) adds (400, -500). Rotation is not taken into account.
            return t.position + new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
        }

        static Vector2 Size(Transform t)
        {
            // Transforms without a RectTransform have zero size, so they never pass Overlaps.
            Vector2 size = t is RectTransform rt ? rt.sizeDelta : Vector2.zero;
            return new Vector2(size.x * t.lossyScale.x, size.y * t.lossyScale.y);
        }

        static string MapLine()
        {
            var buttons = GameSceneBuilder.Map.GetComponentsInChildren<MapLevelButton>();
            var runs = new List<string>();
            int start = 0;
            // The loop runs one past the end to close the last run. For example, states A, A, B
            // give "1-2 A, 3 B". With no buttons no run is added.
            for (int i = 1; i <= buttons.Length; i++) {
                if (i < buttons.Length && State(buttons[i]) == State(buttons[start])) continue;
                string range = i - start == 1 ? (start + 1).ToString() : (start + 1) + "-" + i;
                runs.Add(range + " " + State(buttons[start]));
                start = i;
            }
            return "map (click MapLevel<n>): " + string.Join(", ", runs);
        }

        static string State(MapLevelButton b)
        {
            // The state is the sprite name without its "map_level_" prefix, or "?" when there is
            // no sprite.
            string s = b.ButtonSprite.sprite != null ? b.ButtonSprite.sprite.name : "?";
            return s.Replace("map_level_", "");
        }

        static void Board(StringBuilder sb, GameBoard game)
        {
            if (game == null || game.Slots == null) return;
            // Endless games show points; other games show moves left, plus "+n" when extra moves
            // remain.
            sb.AppendLine((GameBoard.GameType == EGameType.Endless ? $"points {game.GetTotalPoints()}"
                    : $"moves {game.MovesLeft}" + (game.AdditionalMovesLeft > 0 ? "+" + game.AdditionalMovesLeft : ""))
                + (game.SelectedBooster != null ? "  selected " + game.SelectedBooster.name : "")
                + $"  state {game.GameState}  pair {Pair(game)}");
            sb.AppendLine("   " + string.Concat(Enumerable.Range(0, GameBoard.WIDTH).Select(x => x.ToString().PadLeft(3))));
            // y counts upward from the bottom row, so the top row is printed first.
            for (int y = GameBoard.HEIGHT - 1; y >= 0; y--) {
                var row = new StringBuilder(y.ToString().PadLeft(3));
                for (int x = 0; x < GameBoard.WIDTH; x++) row.Append(Code(game.Slots[x, y].Pipe).PadLeft(3));
                sb.AppendLine(row.ToString());
            }
            sb.AppendLine("   chips: colour 0-4, ** universal; R rabbit, C carrot, H hole, O<c> burrow, S<c> stone/stump, Cl cloud, ?<c> changing, B<c> bomb");
        }

        static string Pair(GameBoard game)
        {
            var pipes = game.AQueuePanel.Pipes;
            // The first two queue pipes are printed, with "-" for any that is inactive.
            return string.Join(" ", pipes.Take(2).Select(s => s.gameObject.activeInHierarchy ? ColourCode(s.AColor) : "-"));
        }

        static string ColourCode(int c) => c == Consts.UNIVERSAL_PIPE_COLOR ? "**" : c.ToString();

        static string Code(SPipe pipe)
        {
            // An empty or inactive slot prints ".", and any pipe type not listed prints "#".
            if (pipe == null || !pipe.gameObject.activeInHierarchy) return ".";
            switch (pipe.PipeType) {
                case EPipeType.Colored: return ColourCode(pipe.AColor);
                case EPipeType.Blocker: return "S" + pipe.AColor;
                case EPipeType.Key: return "R";
                case EPipeType.KeyHole: return "C";
                case EPipeType.Hole: return "H";
                case EPipeType.BunnyHole: return "O" + pipe.AColor;
                case EPipeType.Balloon: return "Cl";
                case EPipeType.ChangeColor: return "?" + pipe.AColor;
                case EPipeType.BombCounter: return "B" + pipe.AColor;
                default: return "#";
            }
        }
    }
}
