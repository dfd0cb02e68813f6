// The host's part, as the game and Everest do it: register the mod, load a room from entity
// names, swing the nail with an aim, run frames and print what happened.
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Ixsalia;
using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

// Runs the mod without the game: it registers the module, builds and loads one room, swings four
// times and reports what became of each entity the nail can hit. Registration has to come before
// Settings is read, because registration creates the settings object that Settings casts. Each
// swing presses its aim keys together with V, the default swing key. It then steps at most 8
// frames until a NailHitbox is on the player, logs the player's speed, releases everything and
// lets 20 frames pass.
Everest.Register(new IxsaliaModule());
IxsaliaModule.Settings.ForceEnableNail = true;

int id = 0;
// IDs count up from 1, every entity is 16 by 16, and extra pairs go into Values.
EntityData Place(string name, float x, float y, params (string Key, object Value)[] attrs)
{
    EntityData data = new() { ID = ++id, Name = name, Position = new Vector2(x, y), Width = 16, Height = 16 };
    foreach (var (key, value) in attrs) data.Values[key] = value;
    return data;
}

LevelData room = new() { Name = "start", Solids = { new Rectangle(-200, 0, 400, 16) } };
room.Entities.AddRange(new[] {
    Place("player", 0, 0),
    Place("spinner", 14, -8),
    Place("Ixsalia/NailDashBlock", -24, -16),
    Place("Ixsalia/NailCrystalHeart", 0, -22, ("hitCount", 2)),
    Place("booster", 20, -12),
});
Level level = new() { Session = new Session { Level = "start", Levels = { room } } };
Engine.Scene = level;
level.LoadLevel(Player.IntroTypes.Respawn, true);
Player player = level.Tracker.GetEntity<Player>();
// Taken after LoadLevel so that colliders added as entities join the scene are present; the start
// positions kept here are what the report compares against.
Dictionary<Entity, Vector2> watched = level.Entities.Where(e => e is not Player && e is not SolidTiles && e.Get<IxsaliaNailCollider>() != null)
    .ToDictionary(e => e, e => e.Position);

void Swing(string what, params Keys[] aim)
{
    foreach (Keys key in aim.Append(Keys.V)) MInput.Press(key);
    for (int i = 0; i < 8 && player.Get<NailHitbox>() == null; i++) Engine.Update();
    Console.WriteLine($"swing {what}: player speed {player.Speed}");
    MInput.ReleaseAll();
    for (int i = 0; i < 20; i++) Engine.Update();
}

for (int i = 0; i < 10; i++) Engine.Update();
Swing("right", Keys.Right);
Swing("left", Keys.Left);
Swing("up", Keys.Up);
Swing("up", Keys.Up);

foreach (var (entity, start) in watched)
{
    string state = entity.Scene == null ? "removed"
        : entity is HeartGem heart ? (heart.collected ? "collected" : $"standing, hit counter {entity.Get<HitCounter>()?.Count}")
        : entity.Position != start ? $"moved from {start} to {entity.Position}" : "untouched";
    Console.WriteLine($"{entity.GetType().Name}: {state}");
}
