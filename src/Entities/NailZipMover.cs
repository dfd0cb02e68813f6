/*
 * A solid block that travels from its placed position to a node after a nail hit, drawn as cogs
 * inside a tiled border, with a separate entity drawing the rope and cogs of its path. OnNailHit
 * sets activated, which one of two coroutines waits for. Sequence goes out and comes back;
 * NoReturnSequence goes one way, then swaps its endpoints so the next hit sends the block back.
 * Both write percent, which Render and ZipMoverPathRenderer read to spin cogs and scroll rope
 * teeth. A hit counter can set disabled, after which hits only rebound, and a settings asset in
 * the texture folder drives the bloom for each light frame.
 */
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.Ixsalia;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Utils;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.Ixsalia.Entities;

[CustomEntity("Ixsalia/NailZipMover")]
public class NailZipMover : Solid {
    /// <summary>
    /// The border is a 3x3 grid of 8-pixel tiles cut from the block texture: index 0 is the first
    /// column or row, 2 the last, and 1 the middle.
    /// </summary>
    private MTexture[,] edges = new MTexture[3, 3];
    /// <summary>
    /// Render passes this to GetSubtexture as the texture to fill for each cropped cog.
    /// </summary>
    private MTexture temp = new MTexture();
    private SoundSource sfx = new SoundSource();
    private EventInstance noReturnSound;
    private Sprite streetlight;
    private BloomPoint bloom;
    private ZipMoverPathRenderer pathRenderer;
    private List<MTexture> innerCogs;
    private bool drawBlackBorder;
    private Vector2 start;
    private Vector2 target;
    /// <summary>
    /// Eased progress from 0 to 1 along the path; it falls back toward 0 while returning.
    /// </summary>
    private float percent;
    /// <summary>
    /// Set by OnNailHit and cleared by the running sequence when a trip ends.
    /// </summary>
    private bool activated;
    private bool disabled;
    private bool noReturn;
    private bool experimentalDelay;
    private float speed;
    private float returnSpeed;
    private string textureFolder;
    private string soundEvent;
    private ExtraSettings.NailZipMoverSettings extraSettings = new();

    public override void Update() {
        base.Update();
        // Bloom settings are indexed by the streetlight frame that the sequences set: 1 when idle,
        // 3 when moving out, and 2 when returning.
        ExtraSettings.NailZipMoverSettings.BloomSettings.BloomOption bloomSetting = extraSettings.Bloom[streetlight.CurrentAnimationFrame];
        bloom.Y = bloomSetting.Y;
        // CenterX minus Position.X is half the width, so a 32-wide block places the bloom at 16
        // plus the configured X.
        bloom.X = (CenterX - Position.X) + bloomSetting.X;
        bloom.Visible = bloomSetting.Enabled;
    }

    public NailZipMover(EntityData data, Vector2 offset)
        : this(data.Position + offset, data.Width, data.Height, data.Nodes[0] + offset, data.Attr("textureFolder", "objects/zipmover/")) {
        // A missing settings asset leaves the default settings in place, because the
        // null-conditional makes the comparison false; a failed parse logs the warning and goes
        // back to the defaults.
        if (Everest.Content.Get($"Graphics/Atlases/Gameplay/{textureFolder}/settings", false)?
                .TryDeserialize(out extraSettings) == false) {
            Logger.Warn("Ixsalia", "Failed deserializing NailZipMoverSettings");
            extraSettings = new();
        }

        // Both speeds are units of progress per second: speed 2 crosses the path in 0.5 s, and
        // returnSpeed 0.5 takes 2 s.
        speed = data.Float("speed", 2f);
        returnSpeed = data.Float("returnSpeed", 0.5f);
        noReturn = data.Bool("noReturn", false);
        drawBlackBorder = data.Bool("drawBlackBorder", true);
        soundEvent = data.Attr("soundEvent", "event:/game/01_forsaken_city/zip_mover");
        pathRenderer = new ZipMoverPathRenderer(this, data.HexColor("ropeColor"), data.HexColor("ropeLightColor"));
        bloom = new BloomPoint(1f, 6f) {
            Position = new(Width / 2f, 4f)
        };
        if (data.Bool("bloom", true)) {
            Add(bloom);
        }

        // The sequence is picked once at construction from noReturn.
        Add(new Coroutine((noReturn ? NoReturnSequence() : Sequence())));
        experimentalDelay = data.Bool("experimentalCooldown", false);
        if (Get<IxsaliaNailCollider>() == null) {
            Add(IxsaliaNailCollider.CreateAfterHitNailCollider(OnNailHit));
        }

        // When the counter fires, its callback sets disabled, so later hits rebound without
        // activating.
        Add(HitCounter.CreateHitCounter(data.Int("hitCount", -1), -10, false, data.HexColor("hitCountColor", Color.Gray), () => disabled = true));
    }

    public NailZipMover(Vector2 position, int width, int height, Vector2 target, string texturefolder)
        : base(position, width, height, false) {
        Depth = -9999;
        start = Position;
        this.target = target;
        Add(new LightOcclude());
        // The trailing slash is trimmed so the paths below join with a single '/'.
        textureFolder = texturefolder.TrimEnd('/');
        string streetlightpath = $"{textureFolder}/light";
        string blockpath = $"{textureFolder}/block";
        string innercogpath = $"{textureFolder}/innercog";
        innerCogs = GFX.Game.GetAtlasSubtextures(innercogpath);
        Add(streetlight = new Sprite(GFX.Game, streetlightpath));
        streetlight.Add("frames", "", 1f);
        streetlight.Play("frames", false, false);
        streetlight.Active = false;
        // Frame 1 is the idle light that both sequences return to.
        streetlight.SetAnimationFrame(1);
        streetlight.Position = new Vector2((float)(Width / 2.0 - streetlight.Width / 2.0), 0f);
        for (int i = 0; i < 3; i++) {
            for (int j = 0; j < 3; j++) {
                // i picks the 8-pixel column and j the row within the block texture.
                edges[i, j] = GFX.Game[blockpath].GetSubtexture(i * 8, j * 8, 8, 8);
            }
        }

        SurfaceSoundIndex = 7;
        sfx.Position = new Vector2(Width, Height) / 2f;
        Add(sfx);
    }

    private bool OnNailHit(Player player, Vector2 nailDir) {
        // If any attached static mover's collider reports a hit, this block ignores the hit
        // entirely, with no rebound.
        foreach (StaticMover staticMover in staticMovers) {
            if (staticMover.Entity.Get<IxsaliaNailCollider>()?.HasBeenHit == true) {
                return false;
            }
        }

        IxsaliaAPI.ApplyNailRebound(1f);
        IxsaliaAPI.PlayNailTinkSound();
        IxsaliaAPI.ConsumeNailSwing();
        // The rebound, sound and shake happen even when the block is already moving or disabled;
        // only activation depends on those flags.
        StartShaking(0.08f);
        if (activated || disabled) {
            return false;
        }

        activated = true;
        return true;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        // The path renderer is its own entity, at depth 5000, so it is added and removed alongside
        // the block.
        scene.Add(pathRenderer);
    }

    public override void Removed(Scene scene) {
        // This stops the one-way sound if the block leaves the scene mid-trip.
        Audio.Stop(noReturnSound);
        scene.Remove(pathRenderer);
        pathRenderer = null;
        base.Removed(scene);
    }

    public override void Render() {
        Vector2 position = Position;
        Position += Shake;
        Draw.Rect(X + 1f, Y + 1f, Width - 2f, Height - 2f, Color.Black);
        int dir = 1;
        float cogAngle = 0;
        int count = innerCogs.Count;
        // Cogs sit at 8-pixel cell centres starting at 4. dir flips after each cog so neighbours
        // turn opposite ways, and cogs turning backward are drawn at half brightness.
        for (int j = 4; j <= Height - 4; j += 8) {
            int prevdir = dir;
            for (int k = 4; k <= Width - 4; k += 8) {
                // The angle, plus dir times percent times 4π, is measured in quarter turns, and
                // its fractional part picks the frame. With 8 frames, cogAngle 0, dir 1 and
                // percent 0.0625: 0.25π / 0.5π = 0.5, which selects frame 4.
                MTexture innerCog = innerCogs[(int)(mod((cogAngle + (dir * percent * MathF.PI * 4)) / (MathF.PI / 2f), 1f) * count)];
                Rectangle subRect = new(0, 0, innerCog.Width, innerCog.Height);
                Vector2 drawOffset = Vector2.Zero;
                // Cogs in the outer cells are cropped by 2 pixels on the outer side and their draw
                // point is shifted 2 pixels.
                if (k <= 4) {
                    drawOffset.X = 2f;
                    subRect.X = 2;
                    subRect.Width -= 2;
                } else if (k >= Width - 4) {
                    drawOffset.X = -2f;
                    subRect.Width -= 2;
                }

                if (j <= 4) {
                    drawOffset.Y = 2f;
                    subRect.Y = 2;
                    subRect.Height -= 2;
                } else if (j >= Height - 4) {
                    drawOffset.Y = -2f;
                    subRect.Height -= 2;
                }

                innerCog.GetSubtexture(subRect.X, subRect.Y, subRect.Width, subRect.Height,
                        temp)
                    .DrawCentered(Position + new Vector2(k, j) + drawOffset,
                        Color.White * (dir < 0 ? 0.5f : 1f));
                dir = -dir;
                cogAngle += MathF.PI / 3f;
            }

            // If a row held an even number of cogs, dir is back where it started, so it is
            // flipped; this way every row starts opposite to the row before.
            if (prevdir == dir) {
                dir = -dir;
            }
        }

        for (int l = 0; l < Width / 8.0; l++) {
            for (int m = 0; m < Height / 8.0; m++) {
                // For a width of 32, Width / 8.0 - 1 is 3, so l = 3 selects the last column, 2.
                int c = l == 0 ? 0 : (l == Width / 8.0 - 1.0 ? 2 : 1);
                int d = m == 0 ? 0 : (m == Height / 8.0 - 1.0 ? 2 : 1);
                // The middle tile (1,1) is never drawn, so the cogs show through and only the
                // border is tiled.
                if (c != 1 || d != 1) {
                    edges[c, d].Draw(new Vector2(X + (l * 8), Y + (m * 8)));
                }
            }
        }

        base.Render();
        Position = position;
    }

    /// <summary>
    /// This works only for motion along one axis, on a 0.03 s interval. It checks for a solid just
    /// past the leading corner on each side and emits scrape particles along the side that touches
    /// one.
    /// </summary>
    private void ScrapeParticlesCheck(Vector2 to) {
        if (!Scene.OnInterval(0.03f)) {
            return;
        }

        bool movingY = to.Y != ExactPosition.Y;
        bool movingX = to.X != ExactPosition.X;
        if (movingY && !movingX) {
            int dirY = System.Math.Sign(to.Y - ExactPosition.Y);
            Vector2 edge = (dirY != 1) ? TopLeft : BottomLeft;
            // The span is trimmed at one end. Moving down with Height 48, it starts at min(36, 20)
            // = 20, giving offsets 20, 28, 36 and 44; moving up, it ends at max(16, Height - 16).
            int spanStart = 4;
            if (dirY == 1) {
                spanStart = System.Math.Min((int)Height - 12, 20);
            }

            int spanEnd = (int)Height;
            if (dirY == -1) {
                spanEnd = System.Math.Max(16, (int)Height - 16);
            }

            // The probe point lies 2 pixels outside the side and 2 pixels back against the motion
            // from the leading corner.
            if (Scene.CollideCheck<Solid>(edge + new Vector2(-2f, -dirY * 2))) {
                for (int i = spanStart; i < spanEnd; i += 8) {
                    SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, TopLeft + new Vector2(0f, i + (dirY * 2f)),
                        (dirY == 1) ? -MathF.PI / 4f : (MathF.PI / 4f));
                }
            }

            if (!Scene.CollideCheck<Solid>(edge + new Vector2(Width + 2f, -dirY * 2))) {
                return;
            }

            for (int j = spanStart; j < spanEnd; j += 8) {
                SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, TopRight + new Vector2(-1f, j + (dirY * 2f)),
                    (dirY == 1) ? (-3f * MathF.PI / 4f) : (3f * MathF.PI / 4f));
            }
        } else if (movingX && !movingY) {
            int dirX = System.Math.Sign(to.X - ExactPosition.X);
            Vector2 edge = (dirX != 1) ? TopLeft : TopRight;
            int spanStart = 4;
            if (dirX == 1) {
                spanStart = System.Math.Min((int)Width - 12, 20);
            }

            int spanEnd = (int)Width;
            if (dirX == -1) {
                spanEnd = System.Math.Max(16, (int)Width - 16);
            }

            if (Scene.CollideCheck<Solid>(edge + new Vector2(-dirX * 2, -2f))) {
                for (int k = spanStart; k < spanEnd; k += 8) {
                    SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, TopLeft + new Vector2(k + (dirX * 2f), -1f),
                        (dirX == 1) ? (3f * MathF.PI / 4f) : MathF.PI / 4f);
                }
            }

            if (!Scene.CollideCheck<Solid>(edge + new Vector2(-dirX * 2, Height + 2f))) {
                return;
            }

            for (int l = spanStart; l < spanEnd; l += 8) {
                SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, BottomLeft + new Vector2(l + (dirX * 2f), 0f),
                    (dirX == 1) ? (-3f * MathF.PI / 4f) : (-MathF.PI / 4f));
            }
        }
    }

    private IEnumerator NoReturnSequence() {
        Vector2 start = Position;
        bool returning = false;
        while (true) {
            float at = 0f;
            while (!activated) {
                yield return null;
            }

            // The sound is kept so it can be stopped on arrival or in Removed.
            noReturnSound = Audio.Play(soundEvent);
            Input.Rumble(RumbleStrength.Light, RumbleLength.Short);
            StartShaking(0.1f);
            // A 0.1 s wind-up after the hit passes before the block moves.
            yield return 0.1f;
            streetlight.SetAnimationFrame(3);
            StopPlayerRunIntoAnimation = false;
            while (at < 1) {
                yield return null;
                at = Calc.Approach(at, 1f, speed * Engine.DeltaTime);
                // When returning, percent runs from 1 down to 0, so the cogs and teeth turn
                // backward.
                percent = returning ? (1 - Ease.SineIn(at)) : Ease.SineIn(at);
                Vector2 to = Vector2.Lerp(start, target, Ease.SineIn(at));
                ScrapeParticlesCheck(to);
                if (Scene.OnInterval(0.1f)) {
                    pathRenderer.CreateSparks();
                }

                MoveTo(to);
            }

            StartShaking(0.2f);
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            SceneAs<Level>().Shake();
            StopPlayerRunIntoAnimation = true;
            Audio.Stop(noReturnSound);
            streetlight.SetAnimationFrame(1);
            activated = false;
            // Swapping target and start makes the next hit send the block back to where it just
            // came from.
            target = start;
            start = Position;
            returning = !returning;
        }
    }

    private IEnumerator DelayedStop(EventInstance instance) {
        yield return 0.5f;
        Audio.Stop(instance);
    }

    private IEnumerator Sequence() {
        Vector2 start = Position;
        while (true) {
            while (!activated) {
                yield return null;
            }

            sfx.Play(soundEvent);
            Input.Rumble(RumbleStrength.Light, RumbleLength.Short);
            StartShaking(0.1f);
            yield return 0.1f;
            streetlight.SetAnimationFrame(3);
            StopPlayerRunIntoAnimation = false;
            // at advances linearly at speed per second, and SineIn eases it, so the block
            // accelerates toward the node.
            float at = 0f;
            while (at < 1) {
                yield return null;
                at = Calc.Approach(at, 1f, speed * Engine.DeltaTime);
                percent = Ease.SineIn(at);
                Vector2 to = Vector2.Lerp(start, target, percent);
                ScrapeParticlesCheck(to);
                if (Scene.OnInterval(0.1f)) {
                    pathRenderer.CreateSparks();
                }

                MoveTo(to);
            }

            StartShaking(0.2f);
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            SceneAs<Level>().Shake();
            StopPlayerRunIntoAnimation = true;
            // The block rests for 0.5 s at the node before returning at returnSpeed.
            yield return 0.5f;
            StopPlayerRunIntoAnimation = false;
            streetlight.SetAnimationFrame(2);
            at = 0f;
            while (at < 1) {
                yield return null;
                at = Calc.Approach(at, 1f, returnSpeed * Engine.DeltaTime);
                percent = 1f - Ease.SineIn(at);
                // The return lerps from target back to start, and percent falls from 1 to 0 so the
                // cogs unwind.
                Vector2 to = Vector2.Lerp(target, start, Ease.SineIn(at));
                MoveTo(to);
            }

            StopPlayerRunIntoAnimation = true;
            StartShaking(0.2f);
            streetlight.SetAnimationFrame(1);
            activated = false;
        }
    }

    /// <summary>
    /// The result always lies in [0, m), even for negative x: x = -0.25 and m = 1 gives -0.25 % 1 =
    /// -0.25, then (0.75) % 1 = 0.75.
    /// </summary>
    public float mod(float x, float m) {
        return (x % m + m) % m;
    }

    public class ZipMoverPathRenderer : Entity {
        private NailZipMover zipMover;

        private MTexture cog;

        private Vector2 from;

        private Vector2 to;

        private Vector2 sparkAdd;

        private float sparkDirFromA;

        private float sparkDirFromB;

        private float sparkDirToA;

        private float sparkDirToB;
        private Color ropeColor;
        private Color ropeLightColor;

        public ZipMoverPathRenderer(NailZipMover zipMover, Color ropeColor, Color ropeLightColor) {
            this.ropeColor = ropeColor;
            this.ropeLightColor = ropeLightColor;
            Depth = 5000;
            this.zipMover = zipMover;
            // The ends are the block centres at the start and target, captured once at
            // construction.
            from = zipMover.start + new Vector2(zipMover.Width / 2f, zipMover.Height / 2f);
            to = zipMover.target + new Vector2(zipMover.Width / 2f, zipMover.Height / 2f);
            // A perpendicular offset of length 5 places the sparks on both sides of the rope.
            sparkAdd = Calc.Perpendicular(Calc.SafeNormalize(from - to, 5f));
            float angle = Calc.Angle(from - to);
            // Sparks at the from end spray π/8 either side of the path direction; at the to end
            // they spray the reverse way.
            sparkDirFromA = angle + MathF.PI / 8f;
            sparkDirFromB = angle - MathF.PI / 8f;
            sparkDirToA = angle + MathF.PI - MathF.PI / 8f;
            sparkDirToB = angle + MathF.PI + MathF.PI / 8f;
            cog = GFX.Game[zipMover.textureFolder + "/cog"];
        }

        public void CreateSparks() {
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks,
                from + sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirFromA);
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks,
                from - sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirFromB);
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks,
                to + sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirToA);
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks,
                to - sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirToB);
        }

        public override void Render() {
            DrawCogs(Vector2.UnitY, Color.Black); // Hack for black border around the path
            DrawCogs(Vector2.Zero);
            // When enabled, a black rectangle extending 1 pixel past the block is drawn, following
            // its shake.
            if (!zipMover.drawBlackBorder) {
                return;
            }

            Draw.Rect(
                new((int)(zipMover.X + zipMover.Shake.X - 1), (int)(zipMover.Y + zipMover.Shake.Y - 1), (int)zipMover.Width + 2,
                    (int)zipMover.Height + 2),
                Color.Black);
        }

        private void DrawCogs(Vector2 offset, Color? colorOverride = null) {
            Vector2 dir = Calc.SafeNormalize(to - from);
            Vector2 ropeSideA = Calc.Perpendicular(dir) * 3f;
            Vector2 ropeSideB = -Calc.Perpendicular(dir) * 4f;
            // The end cogs make one full turn as percent goes from 0 to 1.
            float rotation = zipMover.percent * MathF.PI * 2f;
            Draw.Line(from + ropeSideA + offset, to + ropeSideA + offset, colorOverride ?? ropeColor);
            Draw.Line(from + ropeSideB + offset, to + ropeSideB + offset, colorOverride ?? ropeColor);
            // The teeth sit 4 pixels apart, and their first offset, 4 - (percent·8π mod 4),
            // scrolls with percent. One side counts from the from end and the other from the to
            // end, so the two sides appear to run in opposite directions.
            for (float toothAt = 4f - (float)(zipMover.percent * Math.PI * 8.0 % 4.0);
                 toothAt < (to - from).Length();
                 toothAt += 4f) {
                Vector2 toothA = from + ropeSideA + Calc.Perpendicular(dir) + dir * toothAt;
                Vector2 toothB = to + ropeSideB - dir * toothAt;
                Draw.Line(toothA + offset, toothA + dir * 2f + offset, colorOverride ?? ropeLightColor);
                Draw.Line(toothB + offset, toothB - dir * 2f + offset, colorOverride ?? ropeLightColor);
            }

            cog.DrawCentered(from + offset, colorOverride ?? Color.White, 1f, rotation);
            cog.DrawCentered(to + offset, colorOverride ?? Color.White, 1f, rotation);
        }
    }
}
