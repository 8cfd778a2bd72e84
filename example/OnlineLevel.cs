// The level's online parts, beside the offline level scene (LevelScene): the zombie prefab that the
// master spawns for everyone streams its pose to the other players (PUNAgent, observed), and each
// character's shown grenade is a throwable grenade with its own view, as the networked inventory
// equips the character's shown items (PlayerInventory.UseItemNetworked).
using System.Linq;
using UnityEngine;

public static class OnlineLevel
{
    /// <summary>Adds the online parts to the level's prefabs (again after EngineHost.Reset makes them anew).</summary>
    public static void AddPrefabs()
    {
        var zombie = (GameObject)Resources.Load("Zombie");
        if (zombie == null || zombie.GetComponent<PUNAgent>()) return;
        zombie.GetComponent<PhotonView>().ObservedComponents.Add(zombie.AddComponent<PUNAgent>());
        foreach (var character in LevelScene.Characters)
        {
            var shown = character.GetComponent<PUNPlayer>().Items.First(i => i.Type == Item.Types.Grenade).gameObject;
            var from = ((GameObject)Resources.Load("Grenade")).GetComponent<Item>();
            (shown.GetComponent<Item>().TimeToExplote, shown.GetComponent<Item>().MaxDamage) = (from.TimeToExplote, from.MaxDamage);
            shown.AddComponent<PhotonView>();
            shown.AddComponent<Rigidbody>().isKinematic = true;
            shown.AddComponent<SphereCollider>().radius = 0.1f;
            var grenade = shown.AddComponent<Grenade>();
            (grenade.IsOfPlayer, grenade.enabled) = (true, false);
            var blast = new GameObject("Explosion");
            blast.transform.SetParent(shown.transform, false);
            blast.SetActive(false);
            grenade.ExplosionEffects = new[] { blast };
        }
    }
}
