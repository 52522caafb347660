// What the scenes of the start build alike: prefab assets, children, spawn points and the player's
// sword as its Inspector holds it.
using System.Linq;
using UnityEngine;

static class Host
{
    public static GameObject Prefab(string name, string tag = "Untagged") => StandIn.Prefab(new GameObject(name) { tag = tag });

    public static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static Transform[] Points(params Vector3[] at) => at.Select(p => { var t = new GameObject("SpawnPoint").transform; t.position = p; return t; }).ToArray();

    /// <summary>The sword circling the player, with its stats, its spin and the spin sheet's placeholder frames.</summary>
    public static RotateSword Sword(GameObject player)
    {
        var sword = Child("Sword", player);
        sword.tag = "Weapon";
        sword.transform.localPosition = new Vector3(0, 1.5f, 0);
        sword.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 1.2f);
        var ws = sword.AddComponent<WeaponStats>();
        ws.radius = 1.5f; ws.defaultSpin = 180;
        ws.hitEffect = Prefab("SwordHit").transform;
        var rs = sword.AddComponent<RotateSword>();
        rs.ws = ws; rs.rotating = true;
        rs.blockSprite = Child("Hands", sword).AddComponent<SpriteRenderer>();
        rs.sprites = new Sprite[16];
        Resources.Register("Characters/char_knight01_spin", Enumerable.Range(0, 16).Select(i => new Sprite("spin" + i)).ToArray());
        return rs;
    }
}
