/*
 * Holds static tables that map virtual key codes to strings. CreateTables builds them once, and
 * GetLookupTable fetches them by enum. Until CreateTables has run, the Korean and KoreanS fields
 * are null, so GetLookupTable returns null for them too. Only the Korean pair is filled in this
 * class; the Hiragana and Katakana fields are never assigned here.
 */
using System.Collections.Generic;
using WindowsInput.Native;

public class KeyboardLookupTables
{
    static Dictionary<VirtualKeyCode, string> Korean;
    static Dictionary<VirtualKeyCode, string> KoreanS;
    static Dictionary<VirtualKeyCode, string> Hiragana;
    static Dictionary<VirtualKeyCode, string> Katakana;

    /// <summary>
    /// Only Korean and KoreanS have a case in GetLookupTable, so Hiragana and Katakana take the
    /// default branch and yield null.
    /// </summary>
    public enum Tables{
        Korean,
        KoreanS,
        Hiragana,
        Katakana
    }


    public static void CreateTables()
    {
        CreateKoreanTables();
    }

    private static void CreateKoreanTables()
    {
        // Each call makes fresh dictionaries, so calling CreateTables again rebuilds the tables
        // instead of throwing on the duplicate keys that Add rejects.
        Korean = new Dictionary<VirtualKeyCode, string>();
        KoreanS = new Dictionary<VirtualKeyCode, string>();
        Korean.Add(VirtualKeyCode.VK_Q, "ㅂ");
        Korean.Add(VirtualKeyCode.VK_W, "ㅈ");
        Korean.Add(VirtualKeyCode.VK_E, "ㄷ");
        Korean.Add(VirtualKeyCode.VK_R, "ㄱ");
        Korean.Add(VirtualKeyCode.VK_T, "ㅅ");
        Korean.Add(VirtualKeyCode.VK_Y, "ㅛ");
        Korean.Add(VirtualKeyCode.VK_U, "ㅕ");
        Korean.Add(VirtualKeyCode.VK_I, "ㅑ");
        Korean.Add(VirtualKeyCode.VK_O, "ㅐ");
        Korean.Add(VirtualKeyCode.VK_P, "ㅔ");
        Korean.Add(VirtualKeyCode.VK_A, "ㅁ");
        Korean.Add(VirtualKeyCode.VK_S, "ㄴ");
        Korean.Add(VirtualKeyCode.VK_D, "ㅇ");
        Korean.Add(VirtualKeyCode.VK_F, "ㄹ");
        Korean.Add(VirtualKeyCode.VK_G, "ㅎ");
        Korean.Add(VirtualKeyCode.VK_H, "ㅗ");
        Korean.Add(VirtualKeyCode.VK_J, "ㅓ");
        Korean.Add(VirtualKeyCode.VK_K, "ㅏ");
        Korean.Add(VirtualKeyCode.VK_L, "ㅣ");
        Korean.Add(VirtualKeyCode.VK_Z, "ㅋ");
        Korean.Add(VirtualKeyCode.VK_X, "ㅌ");
        Korean.Add(VirtualKeyCode.VK_C, "ㅊ");
        Korean.Add(VirtualKeyCode.VK_V, "ㅍ");
        Korean.Add(VirtualKeyCode.VK_B, "ㅠ");
        Korean.Add(VirtualKeyCode.VK_N, "ㅜ");
        Korean.Add(VirtualKeyCode.VK_M, "ㅡ");
        // KoreanS covers only eight keys (Q, W, E, R, T, Y, O, P), against the 26 letter keys in
        // Korean, so a lookup of any other key finds no entry.
        KoreanS.Add(VirtualKeyCode.VK_Q, "ㅃ");
        KoreanS.Add(VirtualKeyCode.VK_W, "ㅉ");
        KoreanS.Add(VirtualKeyCode.VK_E, "ㄸ");
        KoreanS.Add(VirtualKeyCode.VK_R, "ㄲ");
        KoreanS.Add(VirtualKeyCode.VK_T, "ㅆ");
        KoreanS.Add(VirtualKeyCode.VK_Y, "ㅛ");
        KoreanS.Add(VirtualKeyCode.VK_O, "ㅒ");
        KoreanS.Add(VirtualKeyCode.VK_P, "ㅖ");
    }

    public static Dictionary<VirtualKeyCode, string> GetLookupTable(Tables lut)
    {
        switch (lut)
        {
            case Tables.Korean:
                return Korean;
            case Tables.KoreanS:
                return KoreanS;
            default:
                return null;
        }
    }
}
