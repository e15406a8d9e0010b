// Stand-in for the game's own classes (global namespace): not the game's code. Only the members the plug-in uses, each
// doing the game's plain part, and the fields a host fills to build a catalogue, the avatars and the menus.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public enum CosmeticType
{
    Hat,
    Face,
    Body
}

public class CosmeticTypeAsset
{
    public CosmeticType type;
    public bool canEquipMultiple;
    public bool meshSwitch;
}

public class PrefabRef
{
    public string path;

    public bool IsValid() => !string.IsNullOrEmpty(path);
}

public class CosmeticAsset
{
    public string name;
    public CosmeticType type;
    public PrefabRef prefab = new PrefabRef();
    public bool tintable;
}

public class MetaManager : MonoBehaviour
{
    public static MetaManager instance;

    // indexed by (int)CosmeticType
    public List<CosmeticTypeAsset> cosmeticTypeAssets = new List<CosmeticTypeAsset>();
    public List<CosmeticAsset> cosmeticAssets = new List<CosmeticAsset>();
    public List<int> cosmeticUnlocks = new List<int>();
    public List<int> cosmeticEquipped = new List<int>();
    // one palette index per tab
    public int[] colorsEquipped = new int[0];
    public List<Color> colors = new List<Color>();
    public List<List<int>> cosmeticPresets = new List<List<int>>();
    public List<List<int>> colorPresets = new List<List<int>>();
    public bool saveReady;
    public bool cosmeticPreviewEnabled;

    private static string SavePath => Path.Combine(Application.persistentDataPath, "save.txt");

    public void Start()
    {
        saveReady = true;
        CosmeticPlayerUpdateLocal(true, false);
    }

    // dresses the menu avatar and the local player in what is worn, with the tab colours
    public void CosmeticPlayerUpdateLocal(bool force, bool tween)
    {
        PlayerAvatarMenu.instance?.playerCosmetics.SetupCosmeticsLogic(cosmeticEquipped, colorsEquipped);
        SemiFunc.PlayerGetLocal()?.playerCosmetics.SetupCosmeticsLogic(cosmeticEquipped, colorsEquipped);
    }

    // a tab that can't stack gives the other worn items of that tab
    public List<CosmeticAsset> GetCosmeticsToUnequip(List<int> _cosmeticEquipped, CosmeticAsset _cosmeticAssetNew)
    {
        if (cosmeticTypeAssets[(int)_cosmeticAssetNew.type].canEquipMultiple) return new List<CosmeticAsset>();
        return _cosmeticEquipped.Select(i => cosmeticAssets[i])
            .Where(a => a != _cosmeticAssetNew && a.type == _cosmeticAssetNew.type).ToList();
    }

    public bool CosmeticEquip(CosmeticAsset _cosmeticAssetNew, bool _isPreview)
    {
        if (_isPreview) return false;
        foreach (var asset in GetCosmeticsToUnequip(cosmeticEquipped, _cosmeticAssetNew))
            cosmeticEquipped.Remove(cosmeticAssets.IndexOf(asset));
        var index = cosmeticAssets.IndexOf(_cosmeticAssetNew);
        if (!cosmeticEquipped.Contains(index)) cosmeticEquipped.Add(index);
        CosmeticPlayerUpdateLocal(true, true);
        return true;
    }

    public void CosmeticUnlock(CosmeticAsset _cosmeticAsset)
    {
        var index = cosmeticAssets.IndexOf(_cosmeticAsset);
        if (!cosmeticUnlocks.Contains(index)) cosmeticUnlocks.Add(index);
        Save();
    }

    public bool CosmeticLockedGet(CosmeticAsset _cosmeticAsset) =>
        !cosmeticUnlocks.Contains(cosmeticAssets.IndexOf(_cosmeticAsset));

    // the save holds the unlocks by name
    public void Save() => File.WriteAllLines(SavePath, cosmeticUnlocks.Select(i => cosmeticAssets[i].name));

    public void CosmeticColorSet(int _index, int _colorID)
    {
        colorsEquipped[_index] = _colorID;
        CosmeticPlayerUpdateLocal(true, true);
    }

    public void CosmeticPresetSet(int _index, List<int> _cosmeticEquipped, int[] _colorsEquipped)
    {
        cosmeticPresets[_index] = new List<int>(_cosmeticEquipped);
        colorPresets[_index] = new List<int>(_colorsEquipped);
    }
}

public class Cosmetic : MonoBehaviour
{
    public CosmeticAsset cosmeticAsset;
}

public class PlayerCosmeticMaterial
{
    public Material material = new Material();
    public Cosmetic cosmetic;

    public void ColorSet(int _albedo, int _emission, int _fresnel, int _colorIndex)
    {
        var color = MetaManager.instance.colors[_colorIndex];
        material.SetColor(_albedo, color);
        material.SetColor(_emission, color);
        material.SetColor(_fresnel, color);
    }
}

public class PlayerCosmetics : MonoBehaviour
{
    private static readonly int AlbedoColor = Shader.PropertyToID("_AlbedoColor");
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    private static readonly int FresnelColor = Shader.PropertyToID("_FresnelColor");

    public int[] colorsEquipped;
    // one per worn item
    public List<PlayerCosmeticMaterial> playerMaterials = new List<PlayerCosmeticMaterial>();
    public PlayerDeathHead deathHead;
    public PlayerAvatarVisuals playerAvatarVisuals;

    public void SetupCosmeticsLogic(List<int> _cosmetics, int[] _colors)
    {
        playerMaterials = _cosmetics.Select(i => new PlayerCosmeticMaterial
        {
            cosmetic = new Cosmetic { cosmeticAsset = MetaManager.instance.cosmeticAssets[i] }
        }).ToList();
        SetupColorsLogic(_colors);
    }

    public void SetupColorsLogic(int[] _colors)
    {
        colorsEquipped = _colors.ToArray();
        SetupColorsAllLogic();
    }

    // each tintable item takes its tab's colour; -1 is no colour
    public void SetupColorsAllLogic()
    {
        foreach (var pm in playerMaterials)
        {
            var color = colorsEquipped[(int)pm.cosmetic.cosmeticAsset.type];
            if (pm.cosmetic.cosmeticAsset.tintable && color >= 0)
                pm.ColorSet(AlbedoColor, EmissionColor, FresnelColor, color);
        }
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public bool isLocal;
    public PhotonView photonView;
    public PlayerCosmetics playerCosmetics;
    public PlayerDeathHead playerDeathHead;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public bool isMenuAvatar;
    public PlayerAvatar playerAvatar;
}

public class PlayerDeathHead : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public PlayerCosmetics playerCosmetics;
}

public class PlayerAvatarMenu : MonoBehaviour
{
    public static PlayerAvatarMenu instance;

    public PlayerCosmetics playerCosmetics;
}

public static class SemiFunc
{
    // the avatars in the level; the host adds them
    public static readonly List<PlayerAvatar> playerList = new List<PlayerAvatar>();

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static List<PlayerAvatar> PlayerGetList() => playerList;
    public static PlayerAvatar PlayerGetLocal() => playerList.FirstOrDefault(p => p.isLocal);
}

public class MenuPageColor : MonoBehaviour
{
    // the tab this picker colours
    public int colorKey;

    public int SelectedColorIDGet() => MetaManager.instance.colorsEquipped[colorKey];

    public void OnDestroy() { }
}

public class MenuElementCosmeticButton : MonoBehaviour
{
    public CosmeticAsset cosmeticAsset;

    // opens the picker for the item's tab
    public MenuPageColor ChangeColorButton() => new MenuPageColor { colorKey = (int)cosmeticAsset.type };
}

public class MenuElementCosmeticSection : MonoBehaviour
{
    public CosmeticType type;

    public MenuPageColor ChangeColorButton() => new MenuPageColor { colorKey = (int)type };
}

public class MenuButton : MonoBehaviour
{
    public bool hovering;
}

public class MenuElementCosmeticPreset : MonoBehaviour
{
    public int presetIndex;
    public MenuButton menuButton = new MenuButton();
    private bool previewing;

    // unless it is worn, puts on the preset's items and its tab colours
    public void TogglePreset()
    {
        if (IsEquipped()) return;
        var mm = MetaManager.instance;
        mm.cosmeticEquipped = new List<int>(mm.cosmeticPresets[presetIndex]);
        var colors = mm.colorPresets[presetIndex];
        for (var tab = 0; tab < colors.Count; tab++) mm.CosmeticColorSet(tab, colors[tab]);
        mm.CosmeticPlayerUpdateLocal(true, true);
    }

    public bool IsEquipped()
    {
        var mm = MetaManager.instance;
        return mm.cosmeticPresets[presetIndex].OrderBy(i => i).SequenceEqual(mm.cosmeticEquipped.OrderBy(i => i))
            && mm.colorPresets[presetIndex].SequenceEqual(mm.colorsEquipped);
    }

    // while hovered, the preview is on and the menu avatar wears the preset
    public void Update()
    {
        if (menuButton.hovering == previewing) return;
        previewing = menuButton.hovering;
        var mm = MetaManager.instance;
        mm.cosmeticPreviewEnabled = previewing;
        if (previewing)
            PlayerAvatarMenu.instance.playerCosmetics.SetupCosmeticsLogic(
                mm.cosmeticPresets[presetIndex], mm.colorPresets[presetIndex].ToArray());
        else mm.CosmeticPlayerUpdateLocal(true, false);
    }

    public void OnDisable() { }
}

public class CosmeticTokenUI : MonoBehaviour
{
    public static CosmeticTokenUI instance;

    // what the catalogue shows as locked
    public List<CosmeticAsset> lockedCosmetics = new List<CosmeticAsset>();

    public void Setup()
    {
        var mm = MetaManager.instance;
        lockedCosmetics = mm.cosmeticAssets.Where(mm.CosmeticLockedGet).ToList();
    }
}

public static class DataDirector
{
    // the game's own version string
    public static string PhotonVersionGet() => Application.version;
}
