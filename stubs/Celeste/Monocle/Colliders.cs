// Stand-in for Monocle's colliders, with the overlap tests computed for real.
using Microsoft.Xna.Framework;

namespace Monocle;

public abstract class Collider
{
    public Entity Entity;
    public Vector2 Position;

    public abstract float Width { get; set; }
    public abstract float Height { get; set; }
    public abstract float Left { get; set; }
    public abstract float Top { get; set; }
    public float Right => Left + Width;
    public float Bottom => Top + Height;

    public float AbsoluteX => (Entity?.Position.X ?? 0) + Position.X;
    public float AbsoluteY => (Entity?.Position.Y ?? 0) + Position.Y;
    public float AbsoluteLeft => (Entity?.Position.X ?? 0) + Left;
    public float AbsoluteTop => (Entity?.Position.Y ?? 0) + Top;
    public float AbsoluteRight => AbsoluteLeft + Width;
    public float AbsoluteBottom => AbsoluteTop + Height;

    public abstract Collider Clone();
    public abstract bool Collide(Vector2 point);
    public abstract bool Collide(Rectangle rect);
    public abstract bool Collide(Collider other);
}

public class Hitbox : Collider
{
    private float width, height;

    public Hitbox(float width, float height, float x = 0, float y = 0)
    {
        this.width = width;
        this.height = height;
        Position = new Vector2(x, y);
    }

    public override float Width { get => width; set => width = value; }
    public override float Height { get => height; set => height = value; }
    public override float Left { get => Position.X; set => Position.X = value; }
    public override float Top { get => Position.Y; set => Position.Y = value; }

    public override Collider Clone() => new Hitbox(width, height, Position.X, Position.Y);

    public override bool Collide(Vector2 point) =>
        point.X >= AbsoluteLeft && point.X < AbsoluteRight && point.Y >= AbsoluteTop && point.Y < AbsoluteBottom;

    public override bool Collide(Rectangle rect) =>
        AbsoluteRight > rect.Left && AbsoluteBottom > rect.Top && AbsoluteLeft < rect.Right && AbsoluteTop < rect.Bottom;

    public override bool Collide(Collider other) => other switch
    {
        Hitbox h => AbsoluteRight > h.AbsoluteLeft && AbsoluteBottom > h.AbsoluteTop && AbsoluteLeft < h.AbsoluteRight && AbsoluteTop < h.AbsoluteBottom,
        _ => other.Collide(this)
    };
}

public class Circle : Collider
{
    public float Radius;

    public Circle(float radius, float x = 0, float y = 0)
    {
        Radius = radius;
        Position = new Vector2(x, y);
    }

    public override float Width { get => Radius * 2; set => Radius = value / 2; }
    public override float Height { get => Radius * 2; set => Radius = value / 2; }
    public override float Left { get => Position.X - Radius; set => Position.X = value + Radius; }
    public override float Top { get => Position.Y - Radius; set => Position.Y = value + Radius; }

    private Vector2 AbsoluteCenter => new(AbsoluteX, AbsoluteY);

    public override Collider Clone() => new Circle(Radius, Position.X, Position.Y);

    public override bool Collide(Vector2 point) => Vector2.Distance(point, AbsoluteCenter) < Radius;

    public override bool Collide(Rectangle rect)
    {
        Vector2 c = AbsoluteCenter;
        Vector2 nearest = new(Math.Clamp(c.X, rect.Left, rect.Right), Math.Clamp(c.Y, rect.Top, rect.Bottom));
        return Vector2.Distance(nearest, c) < Radius;
    }

    public override bool Collide(Collider other) => other switch
    {
        Circle c => Vector2.Distance(AbsoluteCenter, c.AbsoluteCenter) < Radius + c.Radius,
        Hitbox h => CollideBox(h),
        _ => other.Collide(this)
    };

    private bool CollideBox(Hitbox h)
    {
        Vector2 c = AbsoluteCenter;
        Vector2 nearest = new(Math.Clamp(c.X, h.AbsoluteLeft, h.AbsoluteRight), Math.Clamp(c.Y, h.AbsoluteTop, h.AbsoluteBottom));
        return Vector2.Distance(nearest, c) < Radius;
    }
}

public class ColliderList : Collider
{
    public Collider[] colliders;

    public ColliderList(params Collider[] colliders) => this.colliders = colliders;

    private IEnumerable<Collider> Attached() { foreach (var c in colliders) { c.Entity = Entity; yield return c; } }

    public override float Left { get => colliders.Min(c => c.Left); set { float d = value - Left; foreach (var c in colliders) c.Position.X += d; } }
    public override float Top { get => colliders.Min(c => c.Top); set { float d = value - Top; foreach (var c in colliders) c.Position.Y += d; } }
    public override float Width { get => colliders.Max(c => c.Right) - Left; set => throw new NotSupportedException(); }
    public override float Height { get => colliders.Max(c => c.Bottom) - Top; set => throw new NotSupportedException(); }

    public override Collider Clone() => new ColliderList(colliders.Select(c => c.Clone()).ToArray());
    public override bool Collide(Vector2 point) => Attached().Any(c => c.Collide(point));
    public override bool Collide(Rectangle rect) => Attached().Any(c => c.Collide(rect));
    public override bool Collide(Collider other) => Attached().Any(c => c.Collide(other));
}

public static class Collide
{
    /// <summary>
    /// This stub returns false when either entity is not collidable, but Monocle's Collide.Check
    /// tests only the second entity's Collidable, so there an entity with Collidable off can still
    /// find what it overlaps.
    /// </summary>
    public static bool Check(Entity a, Entity b) =>
        a != b && a.Collidable && b.Collidable && a.Collider != null && b.Collider != null && a.Collider.Collide(b.Collider);
}
