using Celeste.Mod.Ixsalia.CelesteNet;
using Celeste.Mod.Ixsalia.Components;
using Celeste.Mod.Ixsalia.Entities;
using Celeste.Mod.Ixsalia.Mechanics;
using Microsoft.Xna.Framework.Input;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixsalia.Tests;

/// <summary>
/// The host's part for one test: registers the modules as Everest does, loads a room from entity
/// names with the player standing at (0, 0) on a floor, presses keys and runs frames.
/// </summary>
public sealed class Room : IDisposable
{
    private static readonly Dictionary<Type, Func<Action<Entity, Scene>>> initialTable = new(Loader.table);
    public readonly List<EverestModule> Modules = new();
    public readonly Session Session = new() { Level = "a" };
    public Level Level;

    public Room(params EverestModule[] before)
    {
        foreach (EverestModule module in before.Append(new IxsaliaModule()))
        {
            Everest.Register(module);
            Modules.Add(module);
        }
        Engine.FreezeTimer = 0;
        Nail.SwingCooldown = Nail.FreezeFrameCooldown = Nail.NailWallBoostTimer = 0;
        Nail.StartDashNextFrame = Nail.SuppressDashEvents = false;
    }

    public static IxsaliaModuleSettings Settings => IxsaliaModule.Settings;
    public Player Player => Level.Tracker.GetEntity<Player>();
    public T Get<T>() where T : Entity => Level.Tracker.GetEntity<T>();
    public List<T> All<T>() where T : Entity => Level.Tracker.GetEntities<T>();

    /// <summary>An entity as a map places it: name, position, attributes as name/value pairs, size and nodes.</summary>
    public static EntityData E(string name, float x, float y, params object[] attrs)
    {
        EntityData data = new() { Name = name, Position = new(x, y), Width = 16, Height = 16 };
        for (int i = 0; i + 1 < attrs.Length; i += 2)
        {
            switch (attrs[i])
            {
                case "width": data.Width = (int)attrs[i + 1]; break;
                case "height": data.Height = (int)attrs[i + 1]; break;
                case "nodes": data.Nodes = (Vector2[])attrs[i + 1]; break;
                default: data.Values[(string)attrs[i]] = attrs[i + 1]; break;
            }
        }
        return data;
    }

    /// <summary>A new room with the nail forced on, loaded with the entities.</summary>
    public static Room R(params EntityData[] entities)
    {
        Room r = new();
        Settings.ForceEnableNail = true;
        return r.Load(entities);
    }

    public Room Load(params EntityData[] entities)
    {
        LevelData room = new() { Name = "a", Solids = { new Rectangle(-160, 0, 320, 16) } };
        room.Entities.Add(E("player", 0, 0));
        for (int i = 0; i < entities.Length; i++)
        {
            entities[i].ID = i + 1;
            (entities[i].Name.EndsWith("Trigger") ? room.Triggers : room.Entities).Add(entities[i]);
        }
        Session.Levels = new() { room };
        return Reload();
    }

    public Room Reload()
    {
        Level ??= new Level { Session = Session };
        Engine.Scene = Level;
        Level.LoadLevel(Player.IntroTypes.Respawn, true);
        return this;
    }

    public void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++)
            Engine.Update();
    }

    /// <summary>Presses the swing button with an aim and runs frames until the swing has begun.</summary>
    public bool Swing(params Keys[] aim)
    {
        NailHitbox before = Player.Get<NailHitbox>();
        foreach (Keys key in aim.Append(Keys.V)) MInput.Press(key);
        bool swung = false;
        for (int i = 0; i < 8 && !swung; i++)
        {
            Frames();
            swung = Player.Get<NailHitbox>() is { } hitbox && hitbox != before;
        }
        MInput.ReleaseAll();
        return swung;
    }

    public void Dispose()
    {
        foreach (EverestModule module in Modules) Everest.Unregister(module);
        Loader.table = new(initialTable);
        NailComponent.Queue.Clear();
        Celeste.Mod.GravityHelper.GravityHelperModule.PlayerInverted = false;
        IxsaliaModule.UnsupportedSkins.Clear();
        MInput.ReleaseAll();
    }
}
