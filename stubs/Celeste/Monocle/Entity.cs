// Stand-in for Monocle's Entity, Component and their lists: adds and removes wait while a list is
// updating, as in the engine, so code may add or remove while it iterates.
using System.Collections;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Entity
{
    public Scene Scene;
    public Vector2 Position;
    public bool Active = true, Visible = true, Collidable = true;
    public int Depth;
    public ComponentList Components { get; }
    private Collider collider;

    public Entity() : this(Vector2.Zero) { }

    public Entity(Vector2 position)
    {
        Position = position;
        Components = new ComponentList(this);
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }

    public Collider Collider
    {
        get => collider;
        set
        {
            collider = value;
            if (value != null) value.Entity = this;
        }
    }

    public float Width => collider?.Width ?? 0;
    public float Height => collider?.Height ?? 0;
    public float Left => collider == null ? X : collider.AbsoluteLeft;
    public float Right => collider == null ? X : collider.AbsoluteRight;
    public float Top => collider == null ? Y : collider.AbsoluteTop;
    public float Bottom => collider == null ? Y : collider.AbsoluteBottom;
    public float CenterX => collider == null ? X : collider.AbsoluteLeft + collider.Width / 2f;
    public float CenterY => collider == null ? Y : collider.AbsoluteTop + collider.Height / 2f;
    public Vector2 Center => new(CenterX, CenterY);
    public Vector2 TopLeft => new(Left, Top);
    public Vector2 TopRight => new(Right, Top);
    public Vector2 BottomLeft => new(Left, Bottom);

    public virtual void Added(Scene scene) => On.Monocle.Entity.Run(orig_Added, this, scene);

    private static void orig_Added(Entity self, Scene scene)
    {
        self.Scene = scene;
        foreach (Component c in self.Components.ToList())
            c.EntityAdded(scene);
    }

    /// <summary>
    /// This only clears Scene here, while Monocle's Entity.Removed also calls EntityRemoved on each
    /// component, which this stub's Component does not have.
    /// </summary>
    public virtual void Removed(Scene scene) => Scene = null;
    public virtual void Awake(Scene scene) { }

    public virtual void Update() => Components.Update();
    /// <summary>
    /// Empty here, so entities draw nothing; Monocle's Entity.Render renders its visible
    /// components.
    /// </summary>
    public virtual void Render() { }
    /// <summary>
    /// Empty here; Monocle's Entity.DebugRender draws the collider and calls DebugRender on its
    /// components.
    /// </summary>
    public virtual void DebugRender(Camera camera) { }

    public void Add(Component component) => Components.Add(component);
    public void Remove(Component component) => Components.Remove(component);
    public void RemoveSelf() => Scene?.Remove(this);
    public T Get<T>() where T : Component => Components.Get<T>();
    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollideCheck(Entity other) => Collide.Check(this, other);

    public bool CollideCheck<T>() where T : Entity => CollideFirst<T>() != null;

    public bool CollideCheck<T>(Vector2 at) where T : Entity
    {
        Vector2 old = Position;
        Position = at;
        bool result = CollideCheck<T>();
        Position = old;
        return result;
    }

    public T CollideFirst<T>() where T : Entity =>
        Scene?.Tracker.GetEntities<T>().FirstOrDefault(e => e != this && Collide.Check(this, e));

    public bool CollideRect(Rectangle rect) => Collidable && collider != null && collider.Collide(rect);
}

public class Component
{
    public Entity Entity;
    public bool Active, Visible;

    public Component(bool active, bool visible)
    {
        Active = active;
        Visible = visible;
    }

    public Scene Scene => Entity?.Scene;

    public virtual void Added(Entity entity) => Entity = entity;
    public virtual void Removed(Entity entity) => Entity = null;
    public virtual void EntityAdded(Scene scene) { }
    public virtual void Update() { }
    public virtual void Render() { }
    public virtual void DebugRender(Camera camera) { }
    public void RemoveSelf() => Entity?.Remove(this);
}

public class ComponentList : IEnumerable<Component>
{
    private readonly Entity entity;
    private readonly List<Component> components = new();
    private readonly List<Component> toAdd = new(), toRemove = new();
    private bool locked;

    internal ComponentList(Entity entity) => this.entity = entity;

    public int Count => components.Count;

    public void Add(Component component)
    {
        if (locked)
        {
            if (!toAdd.Contains(component) && !components.Contains(component)) toAdd.Add(component);
            toRemove.Remove(component);
        }
        else if (!components.Contains(component))
        {
            components.Add(component);
            component.Added(entity);
        }
    }

    public void Remove(Component component)
    {
        if (locked)
        {
            if (components.Contains(component) && !toRemove.Contains(component)) toRemove.Add(component);
            toAdd.Remove(component);
        }
        else if (components.Remove(component))
        {
            component.Removed(entity);
        }
    }

    public void Update()
    {
        locked = true;
        foreach (Component c in components)
            if (c.Active && !toRemove.Contains(c))
                c.Update();
        locked = false;
        foreach (Component c in toRemove.ToList()) Remove(c);
        foreach (Component c in toAdd.ToList()) Add(c);
        toRemove.Clear();
        toAdd.Clear();
    }

    public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    public IEnumerable<T> GetAll<T>() where T : Component => components.OfType<T>().ToList();
    public IEnumerator<Component> GetEnumerator() => components.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAttribute : Attribute
{
    /// <summary>
    /// The inherited flag is ignored, since this Tracker finds subclasses through OfType whatever
    /// it says; Monocle lists a subclass under its base type only when inherited is true.
    /// </summary>
    public TrackedAttribute(bool inherited = false) { }
}

/// <summary>Finds what the scene holds by type.</summary>
public class Tracker
{
    private readonly Scene scene;
    internal Tracker(Scene scene) => this.scene = scene;

    /// <summary>
    /// These scan the whole scene with OfType, so T needs no Tracked attribute; Monocle's Tracker
    /// reads prebuilt lists and fails with a missing key for a type it does not track.
    /// </summary>
    public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();
    public List<T> GetEntities<T>() where T : Entity => scene.Entities.OfType<T>().ToList();

    public List<Component> GetComponents<T>() where T : Component =>
        scene.Entities.SelectMany(e => e.Components).Where(c => c is T).ToList();
}

public class Scene
{
    private readonly List<Entity> entities = new(), toAdd = new(), toRemove = new();
    public float TimeActive;
    public Tracker Tracker { get; }

    public Scene() => Tracker = new Tracker(this);

    public IReadOnlyList<Entity> Entities => entities;

    public void Add(Entity entity)
    {
        if (!toAdd.Contains(entity) && !entities.Contains(entity)) toAdd.Add(entity);
        toRemove.Remove(entity);
    }

    public void Remove(Entity entity)
    {
        if (entities.Contains(entity) && !toRemove.Contains(entity)) toRemove.Add(entity);
        toAdd.Remove(entity);
    }

    /// <summary>Applies pending adds (Added, then Awake) and removes, as Monocle's EntityList does.</summary>
    public void UpdateLists()
    {
        while (toAdd.Count > 0 || toRemove.Count > 0)
        {
            List<Entity> adding = toAdd.ToList();
            toAdd.Clear();
            foreach (Entity e in adding)
            {
                entities.Add(e);
                e.Added(this);
            }
            List<Entity> removing = toRemove.ToList();
            toRemove.Clear();
            foreach (Entity e in removing)
            {
                entities.Remove(e);
                e.Removed(this);
            }
            foreach (Entity e in adding)
                if (e.Scene == this)
                    e.Awake(this);
        }
    }

    public virtual void Update()
    {
        UpdateLists();
        TimeActive += Engine.DeltaTime;
        foreach (Entity e in entities.ToList())
            if (e.Active && e.Scene == this)
                e.Update();
        UpdateLists();
    }

    public bool OnInterval(float interval) =>
        (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);

    public bool CollideCheck<T>(Vector2 point) where T : Entity =>
        Tracker.GetEntities<T>().Any(e => e.Collidable && e.Collider != null && e.Collider.Collide(point));

    /// <summary>Walks from one point to another and returns the last point before something of type T.</summary>
    public Vector2 LineWalkCheck<T>(Vector2 from, Vector2 to, float precision) where T : Entity
    {
        Vector2 step = to - from;
        float length = step.Length();
        if (length == 0) return to;
        step = step / length * precision;
        Vector2 at = from;
        for (float walked = 0; walked <= length; walked += precision, at += step)
            if (CollideCheck<T>(at))
                return at - step;
        return to;
    }
}

/// <summary>
/// Empty here; Monocle's Camera holds a position, zoom, rotation and view matrix.
/// </summary>
public class Camera { }
