/*
 * Holds fixed board layouts as digit strings in public fields named with PRESET_PREFIX, followed
 * by a move count and an index. The constructor collects them by reflection into a dictionary.
 * GetPresetElements then picks one layout at random for the requested move count and turns it into
 * element ids with their starting cells, reading the string in row-major order over the board
 * width.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class MGTrunkPresets {
    public const string PRESET_PREFIX = "p_";
    private Dictionary<string, string> presets;
    #region presets
    //_MOVE_X_Y - number of moves to get correct cell stakk below
    public string p_2_0 = "11122051112207111006044000000330000";
    public string p_2_1 = "22111002211144001110076033000000050";
    public string p_2_2 = "44022000002200005611173301110000111";

    public string p_3_0 = "44022070502206000111003311100001110";
    public string p_3_1 = "73300220600022111000011104461110000";
    public string p_3_2 = "00227443322000011160001110500111000";

    public string p_4_0 = "00007000064400332211100221115000111";
    public string p_4_1 = "02200440221110000111600711100005033";
    public string p_4_2 = "11150001113300111600044022000002207";

    public string p_5_0 = "60000071110050111440011122330002200";
    public string p_5_1 = "00002200605220440111033011100701110";
    public string p_5_2 = "02200000220560441117000111000011144";

    public string p_6_0 = "00000600011144221110022111330000065";
    public string p_6_1 = "00060001112244111223311165000000000";
    public string p_6_2 = "00000221116022111533011160000004400";
    
    public string p_7_0 = "44070220111022011100061113305000000";
    public string p_7_1 = "00000061110000111533011106220004422";
    public string p_7_2 = "00044500001110000111002211170220633";
    #endregion
    
    
    public MGTrunkPresets()
    {
        presets = new Dictionary<string, string>();
        // The const prefix is public too, but its name does not start with the prefix, so only the
        // layout strings are collected.
        FieldInfo[] info = GetType().GetFields();
        foreach(FieldInfo field in info)
        {
            string fieldName = field.Name;
            if (fieldName.StartsWith(PRESET_PREFIX))
            {
                presets.Add(fieldName, (string)field.GetValue(this));
            }
        }
    }

    
    /// <summary>
    /// return PresetElements set from random preset, that can be solved by minimum moves
    /// </summary>
    public List<PresetElement> GetPresetElements(int minMoves)
    {
        List<PresetElement> elements = new List<PresetElement>();
        List<int> taked_elements = new List<int>();
        // Requests outside the stored groups are pulled in; for example 9 becomes 7 and 1 becomes
        // 2.
        minMoves = Mathf.Clamp(minMoves, 2, 7);
        
        // This selects the chosen group into a local dictionary, leaving all presets for later calls.
        Dictionary<string, string> group = (from preset in presets
            where preset.Key.StartsWith(PRESET_PREFIX + minMoves)
            select preset).ToDictionary(k => k.Key, v => v.Value);

        // The key is rebuilt from a random index in [0, Count), so each group's names must be
        // numbered from 0 with no gaps; with three layouts per group the index is 0, 1 or 2.
        string randPresets = group[PRESET_PREFIX + minMoves + "_" + Random.Range(0, group.Count)];
            
        char[] symbols = randPresets.ToCharArray();
        int x = 0;
        int y = 0;
        PresetElement el;
        foreach (char s in symbols)
        {
            // Each character is read as a digit id; the first time a nonzero id is met, its cell
            // becomes that element's position, so each element is added once, at the first of its
            // cells in row-major order.
            int scre = (int)char.GetNumericValue(s);
            if (!taked_elements.Contains(scre) && scre != 0 && s != ' ')
            {
                taked_elements.Add(scre);
                el = new PresetElement(scre, new Vector2(x, y));
                elements.Add(el);
            }

            // Wraps to the next row after width characters; for example with width 5 the sixth
            // character lands at (0,1).
            if (x < MGTrunk.Instance.width - 1)
            {
                x++;
            }
            else
            {
                x = 0;
                y++;
            }
        }

        // Sorting by id makes the list order independent of where pieces sit in the layout.
        elements = elements.OrderBy(e => e.elementId).ToList();
        return elements;
    }
    

    public class PresetElement
    {
        public int elementId;
        /// <summary>
        /// Position in cell units as (column, row), not in pixels.
        /// </summary>
        public Vector2 pos;

        public PresetElement(int elementId, Vector2 pos)
        {
            this.elementId = elementId;
            this.pos = pos;
        }
    }
}
