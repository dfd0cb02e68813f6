/*
 * Makes decals that the decal registry tags "ixsalia_hittable" react to the nail. Parse reads one
 * entry's attributes into fields, ApplyTo gives each matching decal a hitbox and a nail collider,
 * and OnNailHit plays the chosen effects and swaps the decal for its "_hit" animation or its
 * "_hitFinish" image. PlayOnce later swaps the "_hit" decal when its animation runs out. Permanent
 * hits are kept in the mod session under a key of position text plus room name, which ApplyTo
 * checks so a decal already hit loads finished.
 */
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using static Celeste.Mod.DecalRegistry;
namespace Celeste.Mod.Ixsalia.DecalRegistry;

using System.Xml;
using Monocle;

public class HittableDecalRegistryHandler : DecalRegistryHandler {
    public override string Name => "ixsalia_hittable";

    private string sound = null!;
    private bool rebound, consumeSwing;
    public Vector2? position;
    public Vector2 size;
    public string? flag = null!;
    public bool permanent;

    public override void Parse(XmlAttributeCollection xml) {
        // Size (-1, -1) marks "no size attribute"; ApplyTo tests only its X against -1.
        this.size = new Vector2(-1f);

        this.flag = GetString(xml, "flag");
        this.sound = GetString(xml, "sound")!;
        this.rebound = GetBool(xml, "rebound");
        this.consumeSwing = GetBool(xml, "consumeSwing");
        this.permanent = GetBool(xml, "permanent");

        // Both attributes are "x,y" integer pairs. The "none" default leaves position null and
        // size at its marker; position="4,-8" would make the hitbox offset (4, -8).
        string[] pos = GetString(xml, "position", "none")!.Split(',');
        string[] size = GetString(xml, "size", "none")!.Split(',');

        if (pos[0] != "none") {
            this.position = new Vector2(int.Parse(pos[0]), int.Parse(pos[1]));
        }
        if (size[0] != "none") {
            this.size = new Vector2(int.Parse(size[0]), int.Parse(size[1]));
        }
    }

    public override void ApplyTo(Decal decal) {
        var hitDecals = IxsaliaModule.Session.HitDecals;
        // This key has to match the one OnNailHit stores. The finished form is used only when
        // "_hitFinish" textures exist; otherwise the decal is set up as hittable again.
        if (hitDecals.Contains(decal.Position.ToString() + decal.SceneAs<Level>().Session.Level) && GFX.Game.HasAtlasSubtextures(decal.Name + "_hitFinish")) {
            // The atlas is checked with the full Name, while the constructor is given Name without
            // its first seven characters.
            Decal replacement = new Decal(
                decal.Name.Substring(7) + "_hitFinish",
                decal.Position,
                decal.Scale,
                decal.Depth
            );
            decal.Scene?.Add(replacement);
            decal.RemoveSelf();
            return;
        }
        // The hitbox comes from the first frame's size, scaled by ScaleRectangle, and is centred
        // on the decal: a 16 by 24 frame at scale 1 gives a 16 by 24 box at offset (-8, -12).
        int width = decal.textures[0].Width, height = decal.textures[0].Height, hitboxWidth = width, x = 0, y = 0;
        ScaleRectangle(decal, ref x, ref y, ref hitboxWidth, ref height);

        var hitbox = new Hitbox(hitboxWidth, height, -hitboxWidth / 2, -height / 2);
        // An explicit position replaces the centring offset; an explicit size replaces width and
        // height but keeps whichever offset was chosen.
        hitbox.Position = this.position ?? hitbox.Position;
        if ((int)this.size.X != -1) {
            hitbox.Width = this.size.X;
            hitbox.Height = this.size.Y;
        }

        decal.Collider = hitbox;

        // The collider hands this decal back to OnNailHit as its third argument.
        IxsaliaNailCollider myCollider = IxsaliaAPI.CreateNailCollider(OnNailHit, decal);
        decal.Add(myCollider);
    }

    private bool OnNailHit(Player player, Vector2 nailDir, Decal decal) {
        if (this.rebound) {
            IxsaliaAPI.ApplyNailRebound();
        }
        if (this.consumeSwing) {
            IxsaliaAPI.ConsumeNailSwing();
        }
        if (this.sound != null) {
            Audio.Play(this.sound, decal.Position);
        }
        if (this.flag != null) {
            player.level.Session.SetFlag(this.flag);
        }
        if (this.permanent) {
            // Same key format that ApplyTo looks up, so the decal loads in its finished form next
            // time the room is entered.
            IxsaliaModule.Session.HitDecals.Add(decal.Position.ToString() + player.level.Session.Level);
        }
        Decal replacement;
        // With a "_hit" animation the replacement plays it once through PlayOnce; without one it
        // goes straight to "_hitFinish".
        if (GFX.Game.HasAtlasSubtextures(decal.Name + "_hit")) {
            replacement = new Decal(
                decal.Name.Substring(7) + "_hit",
                decal.Position,
                decal.Scale,
                decal.Depth
            );
            replacement.Add(new PlayOnce());
        } else {
            replacement = new Decal(
                decal.Name.Substring(7) + "_hitFinish",
                decal.Position,
                decal.Scale,
                decal.Depth
            );
        }
        decal.Scene?.Add(replacement);
        decal.RemoveSelf();
        return true;
    }

    private class PlayOnce : Component {
        /// <summary>
        /// Created active and visible, so Update runs every frame.
        /// </summary>
        public PlayOnce() : base(true, true) {
        }
        public override void Update() {
            Decal decal = (Decal)base.Entity;
            // True on the frame where the next animation step would reach past the last texture,
            // so the swap happens just before the animation would loop.
            if ((int)(decal.frame + decal.AnimationSpeed * Engine.DeltaTime) >= decal.textures.Count) {
                // For a Name of "decals/rock_hit", name is "rock_hit"; the result is
                // "rock_hitFinish" if those textures exist, else "rock" with the four-character
                // "_hit" cut off.
                string name = decal.Name.Remove(0,7);
                Decal replacement = new Decal(
                    (GFX.Game.HasAtlasSubtextures(decal.Name + "Finish")) ? // support for old naming conventions
                        name + "Finish" : name[0..^4], 
                    decal.Position,
                    decal.Scale,
                    decal.Depth
                );
                decal.Scene?.Add(replacement);
                decal.RemoveSelf();
            }
        }
    }
}
