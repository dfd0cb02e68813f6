// Stand-in for Monocle's images, sprites, textures and atlases. Textures know their size from the
// PNG header and draw nothing; a sprite plays its animations frame by frame.
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Xna.Framework;

namespace Monocle;

public class MTexture
{
    public string AtlasPath;
    public int Width, Height;

    public MTexture() { }
    public MTexture(string atlasPath, int width, int height) { AtlasPath = atlasPath; Width = width; Height = height; }

    public MTexture GetSubtexture(int x, int y, int width, int height, MTexture applyTo = null)
    {
        applyTo ??= new MTexture();
        applyTo.AtlasPath = AtlasPath;
        applyTo.Width = Math.Max(0, Math.Min(width, Width - x));
        applyTo.Height = Math.Max(0, Math.Min(height, Height - y));
        return applyTo;
    }

    /// <summary>
    /// The draw methods have empty bodies here; Monocle's MTexture draws through the engine's
    /// sprite batch.
    /// </summary>
    public void Draw(Vector2 position) { }
    public void DrawCentered(Vector2 position, Color color) { }
    public void DrawCentered(Vector2 position, Color color, float scale, float rotation) { }
}

public class Atlas
{
    private readonly Dictionary<string, MTexture> textures = new();

    /// <summary>Reads every PNG below each folder, keyed by its path without the extension; later folders win.</summary>
    public static Atlas FromFolders(IEnumerable<string> folders)
    {
        Atlas atlas = new();
        foreach (string folder in folders.Where(Directory.Exists))
            foreach (string file in Directory.EnumerateFiles(folder, "*.png", SearchOption.AllDirectories))
            {
                string key = Path.ChangeExtension(Path.GetRelativePath(folder, file), null).Replace('\\', '/');
                byte[] header = new byte[24];
                using (FileStream stream = File.OpenRead(file))
                    stream.ReadExactly(header);
                atlas.textures[key] = new MTexture(key, ReadInt(header, 16), ReadInt(header, 20));
            }
        return atlas;
    }

    private static int ReadInt(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

    public MTexture this[string id] =>
        textures.TryGetValue(id, out MTexture texture) ? texture : throw new KeyNotFoundException($"Texture '{id}' not found in the atlas");

    /// <summary>The textures named key followed by a number, in number order.</summary>
    public List<MTexture> GetAtlasSubtextures(string key) =>
        textures.Where(t => t.Key.Length > key.Length && t.Key.StartsWith(key, StringComparison.Ordinal) && t.Key[key.Length..].All(char.IsDigit))
            .OrderBy(t => int.Parse(t.Key[key.Length..])).Select(t => t.Value).ToList();

    public bool HasAtlasSubtextures(string key) => GetAtlasSubtextures(key).Count > 0;
}

public class GraphicsComponent : Component
{
    public Vector2 Position, Origin, Scale = Vector2.One;
    public float Rotation;
    public Color Color = Color.White;
    public bool FlipX;

    public GraphicsComponent(bool active) : base(active, true) { }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
}

public class Image : GraphicsComponent
{
    /// <summary>
    /// Image has no Render override in this stub, so it draws nothing; Monocle's Image draws its
    /// Texture using its position, origin, scale, rotation, color and flip.
    /// </summary>
    public MTexture Texture;

    public Image(MTexture texture) : this(texture, false) { }
    protected Image(MTexture texture, bool active) : base(active) => Texture = texture;

    public virtual float Width => Texture?.Width ?? 0;
    public virtual float Height => Texture?.Height ?? 0;

    public Image CenterOrigin()
    {
        Origin = new Vector2(Width / 2f, Height / 2f);
        return this;
    }
}

public class Sprite : Image
{
    public class Animation
    {
        public float Delay;
        public MTexture[] Frames;
        public string Goto;
    }

    private readonly Atlas atlas;
    public string Path;
    public Dictionary<string, Animation> Animations = new();
    public string CurrentAnimationID = "";
    public int CurrentAnimationFrame;
    public bool Animating;
    public float Rate = 1f;
    public Vector2? Justify;
    public Action<string> OnFinish;
    private Animation current;
    private float timer;

    public Sprite(Atlas atlas, string path) : base(null, true)
    {
        this.atlas = atlas;
        Path = path;
    }

    public int CurrentAnimationTotalFrames => current?.Frames.Length ?? 0;

    private MTexture[] GetFrames(string path, int[] frames)
    {
        List<MTexture> all = atlas.GetAtlasSubtextures(Path + path);
        if (all.Count == 0)
            throw new Exception($"No frames found for animation path '{Path + path}'!");
        return frames == null || frames.Length == 0 ? all.ToArray() : frames.Select(i => all[i]).ToArray();
    }

    public void Add(string id, string path, float delay, params int[] frames) =>
        Animations[id] = new Animation { Delay = delay, Frames = GetFrames(path, frames) };

    public void Add(string id, string path, float delay, string into, params int[] frames) =>
        Animations[id] = new Animation { Delay = delay, Frames = GetFrames(path, frames), Goto = into };

    public void AddLoop(string id, string path, float delay, params int[] frames) =>
        Animations[id] = new Animation { Delay = delay, Frames = GetFrames(path, frames), Goto = id };

    public void ClearAnimations()
    {
        Animations.Clear();
        current = null;
        CurrentAnimationID = "";
        Animating = false;
    }

    public bool Has(string id) => id != null && Animations.ContainsKey(id);

    public void Play(string id, bool restart = false, bool randomizeFrame = false)
    {
        if (CurrentAnimationID == id && !restart) return;
        if (!Animations.TryGetValue(id, out Animation anim))
            throw new Exception($"No Animation defined for ID: {id}");
        CurrentAnimationID = id;
        current = anim;
        Animating = anim.Delay > 0;
        timer = 0;
        SetAnimationFrame(randomizeFrame ? Calc.Random.Next(anim.Frames.Length) : 0);
    }

    public void SetAnimationFrame(int frame)
    {
        if (current == null) return;
        CurrentAnimationFrame = frame % current.Frames.Length;
        Texture = current.Frames[CurrentAnimationFrame];
    }

    public void Stop()
    {
        Animating = false;
        current = null;
        CurrentAnimationID = "";
    }

    public override void Update()
    {
        if (!Animating || current == null) return;
        // This uses the absolute Rate, so a negative Rate still steps frames forward; Monocle's
        // Sprite steps them backwards when Rate is negative.
        timer += Engine.DeltaTime * Math.Abs(Rate);
        while (Animating && timer >= current.Delay)
        {
            timer -= current.Delay;
            if (CurrentAnimationFrame + 1 < current.Frames.Length)
            {
                SetAnimationFrame(CurrentAnimationFrame + 1);
            }
            else if (current.Goto != null)
            {
                string id = CurrentAnimationID;
                Play(current.Goto, true);
                if (current.Goto == id) continue;
            }
            else
            {
                string id = CurrentAnimationID;
                Animating = false;
                CurrentAnimationID = "";
                OnFinish?.Invoke(id);
            }
        }
    }
}

/// <summary>Sprite definitions read from Sprites.xml files; a later file's entries merge into an earlier sprite of the same name.</summary>
public class SpriteBank
{
    private readonly Atlas atlas;
    private readonly Dictionary<string, XmlElement> sprites = new();

    public SpriteBank(Atlas atlas, IEnumerable<string> xmlFiles)
    {
        this.atlas = atlas;
        foreach (string file in xmlFiles.Where(File.Exists))
        {
            XmlDocument doc = new();
            doc.Load(file);
            foreach (XmlElement sprite in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                if (!sprites.TryGetValue(sprite.Name, out XmlElement existing))
                    sprites[sprite.Name] = sprite;
                else
                    foreach (XmlElement child in sprite.ChildNodes.OfType<XmlElement>())
                        existing.AppendChild(existing.OwnerDocument.ImportNode(child, true));
            }
        }
    }

    public Sprite Create(string id) => CreateOn(new Sprite(atlas, ""), id);

    public T CreateOn<T>(T sprite, string id) where T : Sprite
    {
        if (!sprites.TryGetValue(id, out XmlElement xml))
            throw new Exception($"Missing sprite: {id}");
        sprite.Path = xml.GetAttribute("path");
        foreach (XmlElement anim in xml.ChildNodes.OfType<XmlElement>())
        {
            string animId = anim.GetAttribute("id");
            float delay = anim.HasAttribute("delay") ? float.Parse(anim.GetAttribute("delay"), System.Globalization.CultureInfo.InvariantCulture) : 0;
            int[] frames = ParseFrames(anim.GetAttribute("frames"));
            // A goto attribute keeps only the text before its first ':', so a weighted list of
            // choices yields only its first id; Monocle's SpriteBank turns goto into a weighted
            // random chooser.
            if (anim.Name == "Loop")
                sprite.AddLoop(animId, anim.GetAttribute("path"), delay, frames);
            else if (anim.Name == "Anim")
                sprite.Add(animId, anim.GetAttribute("path"), delay, anim.HasAttribute("goto") ? anim.GetAttribute("goto").Split(':')[0] : null, frames);
        }
        if (xml.HasAttribute("start"))
            sprite.Play(xml.GetAttribute("start"));
        return sprite;
    }

    private static int[] ParseFrames(string frames) =>
        frames.Split(',', StringSplitOptions.RemoveEmptyEntries).SelectMany(part =>
        {
            Match range = Regex.Match(part, @"^(\d+)-(\d+)$");
            return range.Success
                ? Enumerable.Range(int.Parse(range.Groups[1].Value), int.Parse(range.Groups[2].Value) - int.Parse(range.Groups[1].Value) + 1)
                : new[] { int.Parse(part) };
        }).ToArray();
}
