using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Playing on a map started directly: one player per keyboard, deathmatch.</summary>
public class GameTests
{
    private static PlayerInfo[] Players
    {
        get { return Object.FindObjectsOfType<PlayerInfo>().OrderBy(p => p.PlayerNumber).ToArray(); }
    }

    private static Bunny Pawn(int player)
    {
        return (Bunny)Players[player].PawnController.Pawn;
    }

    private static string[] Hud(int player)
    {
        return Play.Texts(Players[player].PlayerView.Hud);
    }

    private static void StartMap()
    {
        Play.Start("Hills");
        Play.Wait(2.5f);
    }

    /// <summary>Puts the second bunny just right of the first, the first aiming at it.</summary>
    private static void FaceEachOther()
    {
        // 1.2 units right and 0.3 up, inside melee reach.
        Pawn(1).Position = Pawn(0).Position + new Vector2(1.2f, 0.3f);
        // The mouse goes to zero first, so the move to (200, 0) reads as a push to the right.
        Host.SetMouse(Vector2.zero);
        Host.Step();
        Host.SetMouse(new Vector2(200, 0));
        Play.Wait(0.5f);
    }

    /// <summary>Puts a crate of the kind where the bunny aims and presses E.</summary>
    private static Crate TakeCrate(Bunny bunny, int kind)
    {
        var crate = Play.Find<CollectionManager>().ActorCollection.Create<Crate>(kind);
        crate.CrateSpawner = Play.Find<CrateSpawner>();
        // Placed 0.8 along the aim from the bunny's origin, so E reaches it.
        crate.Position = bunny.Origin + 0.8f * bunny.AimDirection;
        crate.OnSpawn();
        // The crate needs these frames after OnSpawn before it can be taken.
        Host.Step(2);
        Play.Key(KeyCode.E);
        return crate;
    }

    private static void Slash()
    {
        Play.Key(KeyCode.Mouse0);
        // Waiting a second lets the swing land and the weapon come ready again.
        Play.Wait(1);
    }

    [Fact]
    public void OnePlayerPerKeyboardSpawnsWithItsWeaponsViewAndHud()
    {
        StartMap();
        Assert.Equal(2, Players.Length);
        var spawners = Object.FindObjectsOfType<Spawner>().Select(s => s.transform.position.x).ToArray();
        for (var i = 0; i < 2; i++)
        {
            var pawn = Pawn(i);
            Assert.True(pawn.IsAlive);
            Assert.Contains(spawners, x => Mathf.Abs(x - pawn.Position.x) < 0.5f);
            // A near-zero vertical speed shows the bunny has landed.
            Assert.True(Mathf.Abs(pawn.Velocity.y) < 0.1f);
            Assert.Equal(new[] { WeaponId.Extinguisher, WeaponId.Pickaxe }, pawn.Inventory.Weapons.Select(w => w.Id));
            Assert.Equal(WeaponId.Pickaxe, pawn.Inventory.CurrentWeapon.Id);
            // The HUD reads kills, then deaths, then the third value.
            Assert.Equal(new[] { "0", "0", "14" }, Hud(i).Take(3));
            Assert.True(Players[i].PlayerView.Hud.transform.Find("HealthGroup").gameObject.activeSelf);
        }
        Assert.NotEqual(Players[0].PlayerView.SplitCamera.Camera.rect, Players[1].PlayerView.SplitCamera.Camera.rect);
    }

    [Fact]
    public void EachKeyboardsBindingsMoveJumpAimSwitchAndInteract()
    {
        StartMap();
        var first = Pawn(0);
        var second = Pawn(1);
        var x = first.Position.x;
        Host.Press(KeyCode.D);
        Play.Wait(1);
        Host.Release(KeyCode.D);
        Assert.True(first.Position.x > x + 1);

        var y = first.Position.y;
        Host.Press(KeyCode.W);
        Play.Wait(0.3f);
        Host.Release(KeyCode.W);
        Assert.True(first.Position.y > y + 0.5f);

        Host.SetMouse(Vector2.zero);
        Host.Step();
        Host.SetMouse(new Vector2(0, 300));
        // The aim needs several frames to turn fully upward.
        Host.Step(3);
        Assert.True(first.AimDirection.y > 0.9f);

        // One wheel step goes from the Pickaxe to the Extinguisher, and Q goes back.
        Host.Scroll(1);
        Host.Step(2);
        Assert.Equal(WeaponId.Extinguisher, first.Inventory.CurrentWeapon.Id);
        Play.Key(KeyCode.Q);
        Assert.Equal(WeaponId.Pickaxe, first.Inventory.CurrentWeapon.Id);

        var crate = TakeCrate(first, 2);
        Assert.False(crate.IsAlive);

        x = second.Position.x;
        Host.Press(KeyCode.LeftArrow);
        Play.Wait(1);
        Host.Release(KeyCode.LeftArrow);
        Assert.True(second.Position.x < x - 1);
        // Keypad9 is the second keyboard's switch key.
        Play.Key(KeyCode.Keypad9);
        Assert.Equal(WeaponId.Extinguisher, second.Inventory.CurrentWeapon.Id);
    }

    [Fact]
    public void TheWheelSwitchesKeyboard1ToAWeaponTakenFromACrateAndBack()
    {
        StartMap();
        var first = Pawn(0);
        TakeCrate(first, 0);
        Program.Run("scroll 1");
        Assert.Equal(first.Inventory.Weapons.Last(), first.Inventory.CurrentWeapon);
        Program.Run("scroll -1");
        Assert.Equal(WeaponId.Pickaxe, first.Inventory.CurrentWeapon.Id);
        // The switched-to Pickaxe takes some time to come ready, and is ready within 0.6 s.
        Assert.False(first.Inventory.CurrentWeapon.Ready());
        Play.Wait(0.6f);
        Assert.True(first.Inventory.CurrentWeapon.Ready());
    }

    [Fact]
    public void MeleeHitsKillTheOtherBunnyWhoDropsItsWeaponsScoresAndRespawnsAwayFromTheLiving()
    {
        StartMap();
        var glock = Play.Find<CollectionManager>().ActorCollection.Create<Weapon>(WeaponId.Glock);
        Pawn(1).Inventory.Add(glock);
        FaceEachOther();
        var victim = Pawn(1);

        Slash();
        // One slash only wounds, so it takes two to kill.
        Assert.InRange(victim.Health, 0.01f, 0.99f);
        Slash();
        Assert.False(victim.IsAlive);
        Assert.Contains(Object.FindObjectsOfType<RagdollLimb>(), l => l.transform.IsChildOf(Play.Find<DestructionManager>().transform));
        // The victim's Glock ends up in a dropped inventory crate.
        Assert.Contains(Object.FindObjectsOfType<InventoryCrate>(), c => c.Equipables.Contains(glock));
        Assert.Equal("1", Hud(0)[0]);
        Assert.Equal("1", Hud(1)[1]);

        Play.Wait(2.5f);
        Assert.True(Pawn(1).IsAlive);
        // The respawn must be more than 10 units from the living bunny.
        Assert.True((Pawn(1).Position - Pawn(0).Position).magnitude > 10);
    }

    [Fact]
    public void DyingByOnesOwnHandOrLeavingTheStageLosesACarrot()
    {
        StartMap();
        var player = Players[0];
        Play.Find<DestructionManager>().Apply(new Explosion
        {
            EventTime = Time.time, Player = player, Owner = Pawn(0), Position = Pawn(0).WorldCenterOfMass + new Vector2(0.5f, 0.5f), Power = 3, GroundAmount = 0.5f,
        });
        // Killing oneself takes a kill away as well as adding a death.
        Assert.Equal(-1, player.KillCount);
        Assert.Equal(1, player.DeathCount);

        Play.Wait(2.5f);
        // Far out of the stage, which counts as a second death by one's own hand.
        Pawn(0).Position = new Vector2(-60, 40);
        Host.Step(3);
        Assert.Equal(-2, player.KillCount);
        Assert.Equal(2, player.DeathCount);
    }

    [Fact]
    public void AShotToTheHeadHurtsMoreThanOneToTheBody()
    {
        StartMap();
        var pawn = Pawn(1);
        var head = pawn.Limbs.Single(l => l.name == "Head Limb").ColliderContainer.GetComponentInChildren<Collider2D>();
        var body = pawn.Limbs.Single(l => l.name == "Body Limb").ColliderContainer.GetComponentInChildren<Collider2D>();
        // The same hit on the head does twice the body's damage.
        Assert.Equal(2 * pawn.CalcDamage(body, 0.1f), pawn.CalcDamage(head, 0.1f), 4);
    }

    [Fact]
    public void TakingAWeaponOneHasRefillsItsAmmo()
    {
        StartMap();
        var actors = Play.Find<CollectionManager>().ActorCollection;
        var inventory = Pawn(0).Inventory;
        var first = (ShootingWeapon)actors.Create<Weapon>(WeaponId.Uzi);
        inventory.Add(first);
        inventory.EquipLastAdded();
        Play.Wait(1);
        Host.Press(KeyCode.Mouse0);
        Play.Wait(0.5f);
        Host.Release(KeyCode.Mouse0);
        // Firing, then reloading, leaves the reserve below its full 120.
        Play.Key(KeyCode.R);
        Play.Wait(1.5f);
        var reserve = first.Ammo;
        var second = actors.Create<Weapon>(WeaponId.Uzi);

        // Taking a second Uzi refills the one already held; the new one is not kept, so the
        // inventory stays at 3.
        inventory.Add(second);

        Assert.Equal(3, inventory.Weapons.Count);
        Assert.True(reserve < 120 && first.Ammo == 120);
        Assert.False(second.IsAlive);
    }
}
