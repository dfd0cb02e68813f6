/*
 * Booster that a nail hit flips between red and green, carrying a HitCounter and optionally
 * removed after one boost. Load and Unload must be paired, since they add and remove a hook on
 * every Booster's BoostRoutine that changes behavior only for one-use instances. The constructor
 * and each hit rebuild the sprite through UpdateTexture, which switches to the base booster
 * textures once the counter reads zero.
 */
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Ixsalia;
using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailSwapBooster")]
public class NailSwapBooster : Booster
{
    public HitCounter hitCounter;
    public string textureFolder;
    public bool oneUse;

    public static void Load() => On.Celeste.Booster.BoostRoutine += BoosterDeath;

    public static void Unload() => On.Celeste.Booster.BoostRoutine -= BoosterDeath;
    
    private static IEnumerator BoosterDeath(On.Celeste.Booster.orig_BoostRoutine orig, Booster self, Player player, Vector2 direction)
    {
        if (self is NailSwapBooster nailSwapBooster && nailSwapBooster.oneUse)
        {
            self.outline.RemoveSelf();
            self.light.Visible = false;
            self.Get<HitCounter>()?.RemoveSelf();
        }

        // SwapImmediately runs the base routine inline, so the lines after it run only once the
        // boost routine has finished.
        yield return new SwapImmediately(orig(self, player, direction));

        if (self is NailSwapBooster { oneUse: true })
        {
            // The booster is removed 0.8 seconds after the boost ends; its outline, light and
            // counter were already taken away before the boost began.
            yield return 0.8f;
            self.RemoveSelf();
        }
    }

    public NailSwapBooster(EntityData data, Vector2 offset)
        : base(data.Position + offset, false)
    {
        oneUse = data.Bool("oneUse", false);
        textureFolder = data.Attr("textureFolder", "objects/ixsalia/nailSwapBooster/");
        red = data.Bool("red", false);
        particleType = red ? P_BurstRed : P_Burst;
        // uses defaults to -1; the counter's color follows red and is reset on each swap.
        Add(hitCounter = new HitCounter(true, data.Int("uses", -1), -20));
        hitCounter.SetColor(red ? new Color(231,55,76) : new Color(33,140,101));
        UpdateTexture(this);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Component collider = IxsaliaAPI.CreateNailCollider(OnNailHit, this);

        if (collider != null)
            Add(collider);
    }

    public bool OnNailHit(Player player, Vector2 nailDir, NailSwapBooster self)
    {
        // Returns false without consuming the swing while the booster is respawning or the player
        // is inside it.
        if (self.respawnTimer > 0f || player.CurrentBooster == self)
            return false;
        
        IxsaliaAPI.ConsumeNailSwing();
        self.red = !self.red;
        hitCounter.SetColor(self.red ? new Color(231,55,76) : new Color(33,140,101));
        UpdateTexture(self);
        self.sprite.Play("loop", true, false);
        
        Audio.Play(self.red ? "event:/game/05_mirror_temple/redbooster_reappear" : "event:/game/04_cliffside/greenbooster_reappear", self.Position);

        self.particleType = self.red ? P_BurstRed : P_Burst;
        self.AppearParticles();
        self.wiggler.Start();
        return true;
    }

    public void UpdateTexture(NailSwapBooster self)
    {
        if (hitCounter?.Count == 0)
            hitCounter?.RemoveSelf();
        
        self.sprite.RemoveSelf();
        
        // At a count of zero the counter is removed and the vanilla textures in objects/booster/
        // replace textureFolder.
        string path = hitCounter?.Count == 0 ? "objects/booster/" : textureFolder;
        string color = self.red ? "boosterRed" : "booster";
        
        self.sprite = new Sprite(GFX.Game, path)
        {
            Visible = true,
        };
        
        self.sprite.CenterOrigin();
        self.sprite.Justify = new Vector2(0.5f, 0.5f);
        // Frames are 0-4 loop, 5-8 inside, 9-17 pop and 18-25 spin, the same for both colors.
        self.sprite.AddLoop("loop", color, 0.1f, 0, 1, 2, 3, 4);
        self.sprite.AddLoop("inside", color, 0.1f, 5, 6, 7, 8);
        self.sprite.AddLoop("spin", color, 0.06f, 18, 19, 20, 21, 22, 23, 24, 25);
        self.sprite.Add("pop", color, 0.08f, 9, 10, 11, 12, 13, 14, 15, 16, 17);
        self.sprite.Play("loop");
        self.Add(self.sprite);
    }
}
