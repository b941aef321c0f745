using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using WindowsInput.Native;
using XSOverlay;

/// <summary>
/// Builds the keyboard's keys from the keyboard definition JSON and follows the OS keyboard layout.
/// </summary>
public class KeyboardLoader : MonoBehaviour
{
    public static KeyboardLoader Instance;

    // Raised with the layout handle and its identifier (KLID) once keys are listening, and again
    // whenever the OS layout changes.
    public static event Action<IntPtr, string> KeyboardLayoutChanged;

    public GameObject KeyPrefab;
    public Transform KeyParent;
    public Sprite[] KeyIcons;
    public string DefinitionPath = "Keyboards/Default/keyboard.json";

    public string CurrentKeyboardLayoutName = "";
    KeyboardDefinitions Definitions;
    string CurrentKeyboardIdentifier = "";
    IntPtr CurrentHKL = IntPtr.Zero;
    bool LayoutAnnounced;

    // The definition names keys by their place on a US QWERTY board.
    static readonly IntPtr UsLayout = (IntPtr)0x04090409;

    private void Awake()
    {
        // Keys read Instance and CurrentKeyboardLayoutName as soon as they are enabled.
        Instance = this;
        KeyboardLookupTables.CreateTables();
        ReadKeyboardLayout();
    }

    private void Start()
    {
        LoadKeyboard();
    }

    private void Update()
    {
        if (GetKeyboardLayout(0) != CurrentHKL)
        {
            ReadKeyboardLayout();
            LayoutAnnounced = false;
        }

        // Keys subscribe in OnEnable, so the layout is announced once some key listens. Keys keep
        // the layout in a shared static, so keys enabled later still pick it up.
        if (!LayoutAnnounced && KeyboardLayoutChanged != null)
        {
            LayoutAnnounced = true;
            KeyboardLayoutChanged(CurrentHKL, CurrentKeyboardIdentifier);
        }
    }

    private void ReadKeyboardLayout()
    {
        CurrentHKL = GetKeyboardLayout(0);

        var klid = new StringBuilder(9);
        CurrentKeyboardIdentifier = GetKeyboardLayoutNameW(klid) ? klid.ToString() : ((long)CurrentHKL).ToString("X8");
        CurrentKeyboardLayoutName = GetLayoutName((int)((long)CurrentHKL & 0xFFFF));

        XSTools.log("Keyboard layout: " + CurrentKeyboardLayoutName + " (" + CurrentKeyboardIdentifier + ")");
    }

    // The language of the layout, e.g. "English" or "Korean".
    private static string GetLayoutName(int languageId)
    {
        try
        {
            return CultureInfo.GetCultureInfo(languageId).Parent.EnglishName;
        }
        catch (ArgumentException)
        {
            return languageId.ToString("X4");
        }
    }

    private void LoadKeyboard()
    {
        string path = Path.Combine(Application.streamingAssetsPath, DefinitionPath);
        if (!File.Exists(path))
        {
            XSTools.logErr("Keyboard definition not found: " + path);
            return;
        }

        Definitions = JsonConvert.DeserializeObject<KeyboardDefinitions>(File.ReadAllText(path));
        KeyboardGroups groups = Definitions.keyboardGroups;

        // Clones of an inactive prefab stay inactive, so each key's fields are set before its
        // OnEnable runs.
        bool prefabWasActive = KeyPrefab.activeSelf;
        KeyPrefab.SetActive(false);

        int count = 0;
        float x = 0;
        float rowStep = Definitions.keyWidth + Definitions.keyPadding;

        foreach (KeyLayout group in new KeyLayout[] { groups.mainGroup, groups.navigationGroup, groups.numpadGroup })
        {
            List<List<KeyboardKeyDef>> rows = group == null ? null : group.rows ?? group.ansiRows;
            if (rows == null)
            {
                continue;
            }

            float groupWidth = 0;
            for (int r = 0; r < rows.Count; r++)
            {
                groupWidth = Math.Max(groupWidth, BuildRow(rows[r], x, -r * rowStep, ref count));
            }

            x += groupWidth + Definitions.keyGroupsPadding;
        }

        KeyPrefab.SetActive(prefabWasActive);

        XSTools.log("Keyboard loaded from " + DefinitionPath + ": " + count + " keys");
    }

    // Lays out one row from the left edge x at height y and returns its width. Stretched keys
    // share what the fixed keys leave of rowWidth; spacers only take their room.
    private float BuildRow(List<KeyboardKeyDef> row, float x, float y, ref int count)
    {
        float unit = Definitions.keyWidth + Definitions.keyPadding;
        float fixedUnits = 0;
        int stretchCount = 0;

        foreach (KeyboardKeyDef def in row)
        {
            if (def.stretch)
            {
                stretchCount++;
            }
            else
            {
                fixedUnits += def.width;
            }
        }

        float stretchUnits = stretchCount > 0 ? Math.Max(0, Definitions.rowWidth - fixedUnits) / stretchCount : 0;
        float start = x;

        foreach (KeyboardKeyDef def in row)
        {
            float units = def.stretch ? stretchUnits : def.width;

            if (!def.spacer && CreateKey(def, new Vector2(x, y), new Vector2(units * unit - Definitions.keyPadding, def.height * unit - Definitions.keyPadding)))
            {
                count++;
            }

            x += units * unit;
        }

        return x - start - Definitions.keyPadding;
    }

    private bool CreateKey(KeyboardKeyDef def, Vector2 position, Vector2 size)
    {
        List<VirtualKeyCode> codes = new List<VirtualKeyCode>();
        foreach (string codeName in def.keycodes ?? new List<string> { def.keycode })
        {
            if (!Enum.TryParse(codeName, out VirtualKeyCode code))
            {
                XSTools.logErr("Keyboard definition: unknown key code '" + codeName + "'");
                return false;
            }
            codes.Add(code);
        }

        GameObject obj = Instantiate(KeyPrefab, KeyParent);

        RectTransform rect = obj.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(0, 1);
        rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;

        obj.GetComponent<HapticButton>().HapticClickDuration = (ushort)Definitions.keyHaptic;
        KeyboardKey key = obj.GetComponent<KeyboardKey>();
        key.Key = codes;
        key.ScanCode = new List<uint>();
        key.UsingRawVirtualKeyCode = def.useVirtualKeyCode;
        key.AutoRemapKey = Definitions.autoRemapKeysForNonQwertyLayouts;

        // With remapping, each key keeps its physical place and takes whatever the active layout
        // puts there; otherwise it keeps its virtual key.
        IntPtr scanLayout = Definitions.autoRemapKeysForNonQwertyLayouts ? UsLayout : CurrentHKL;
        foreach (VirtualKeyCode code in codes)
        {
            uint scanCode = MapVirtualKeyExW((uint)code, 0 /* MAPVK_VK_TO_VSC */, scanLayout);
            // A key without a scan code could not be rebuilt from it, so it sends its virtual key.
            if (scanCode == 0)
            {
                key.UsingRawVirtualKeyCode = true;
            }
            key.ScanCode.Add(scanCode);
        }

        key.Label = def.label;
        key.SecondaryLabel = def.secondaryLabel;
        key.FontSize = def.fontSize;
        key.KeyIcon = FindIcon(def.icon);
        key.IconSize = def.iconSize;
        key.IsKeySticky = def.sticky;
        key.IsKeyToggle = def.toggle;
        key.RespectCapsLock = def.respectCapsLock;
        key.IsDoubleTappable = def.isDoubleTappable;

        obj.SetActive(true);
        return true;
    }

    private Sprite FindIcon(string iconName)
    {
        if (string.IsNullOrEmpty(iconName) || KeyIcons == null)
        {
            return null;
        }

        foreach (Sprite icon in KeyIcons)
        {
            if (icon != null && icon.name == iconName)
            {
                return icon;
            }
        }

        XSTools.logErr("Keyboard definition: no icon named '" + iconName + "'");
        return null;
    }

    [DllImport("user32.dll")]
    static extern IntPtr GetKeyboardLayout(uint idThread);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    static extern bool GetKeyboardLayoutNameW(StringBuilder pwszKLID);

    [DllImport("user32.dll")]
    static extern uint MapVirtualKeyExW(uint uCode, uint uMapType, IntPtr dwhkl);
}
