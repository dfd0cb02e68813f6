// Stand-in for the CelesteNet client mod and its server: a client context that creates the loaded
// mods' game components and calls their Handle methods, data types written and read with their
// own Write and Read, and an in-process relay that carries the bytes to every connection, the
// sender's included as an echo.
using System.Reflection;
using System.Runtime.CompilerServices;
using Celeste.Mod.CelesteNet.Client;
using Celeste.Mod.CelesteNet.Client.Components;
using Celeste.Mod.CelesteNet.DataTypes;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CelesteNet
{
    public class CelesteNetBinaryWriter : BinaryWriter
    {
        public CelesteNetBinaryWriter(Stream output) : base(output) { }
        public void Write(Vector2 value) { Write(value.X); Write(value.Y); }
    }

    public class CelesteNetBinaryReader : BinaryReader
    {
        public CelesteNetBinaryReader(Stream input) : base(input) { }
        public Vector2 ReadVector2() => new(ReadSingle(), ReadSingle());
    }

    /// <summary>Knows the data and meta types by name and the connected players by ID.</summary>
    public class DataContext
    {
        private readonly Dictionary<string, Type> dataTypes = new(), metaTypes = new();
        public readonly Dictionary<uint, DataPlayerInfo> Players = new();

        public void RegisterTypes(IEnumerable<Assembly> assemblies)
        {
            foreach (Type type in assemblies.Append(typeof(DataContext).Assembly).Distinct().SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract))
            {
                if (typeof(MetaType).IsAssignableFrom(type))
                    metaTypes[type.Name] = type;
                else if (typeof(DataType).IsAssignableFrom(type))
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    dataTypes[DataType.IDOf(type)] = type;
                }
            }
        }

        public byte[] Write(DataType data)
        {
            using MemoryStream stream = new();
            using CelesteNetBinaryWriter writer = new(stream);
            writer.Write(DataType.IDOf(data.GetType()));
            MetaType[] metas = data.GenerateMeta(this);
            writer.Write(metas.Length);
            foreach (MetaType meta in metas)
            {
                writer.Write(meta.GetType().Name);
                meta.Write(this, writer);
            }
            data.WriteBody(writer);
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>Reads data back, fixes its meta and returns it, or null when its filter refuses it.</summary>
        public DataType Read(byte[] bytes)
        {
            using CelesteNetBinaryReader reader = new(new MemoryStream(bytes));
            DataType data = (DataType)Activator.CreateInstance(dataTypes[reader.ReadString()]);
            data.Meta = new MetaType[reader.ReadInt32()];
            for (int i = 0; i < data.Meta.Length; i++)
            {
                data.Meta[i] = (MetaType)Activator.CreateInstance(metaTypes[reader.ReadString()], true);
                data.Meta[i].Read(this, reader);
            }
            data.ReadBody(reader);
            data.FixupMeta(this);
            return data.FilterHandle(this) ? data : null;
        }
    }

    /// <summary>One player's link to the relay.</summary>
    public class CelesteNetConnection
    {
        public DataPlayerInfo PlayerInfo;
        public readonly List<DataType> Received = new();
        public Action<CelesteNetConnection, DataType> OnReceive;

        public void Send(DataType data) => CelesteNetRelay.Relay(CelesteNetRelay.Data.Write(data));
    }

    /// <summary>The in-process stand-in for the CelesteNet server.</summary>
    public static class CelesteNetRelay
    {
        public static readonly DataContext Data = new();
        public static readonly List<CelesteNetConnection> Connections = new();
        private static uint lastID;

        public static CelesteNetConnection Connect()
        {
            Data.RegisterTypes(Everest.Modules.Select(m => m.GetType().Assembly));
            CelesteNetConnection con = new() { PlayerInfo = new DataPlayerInfo { ID = ++lastID } };
            Data.Players[con.PlayerInfo.ID] = con.PlayerInfo;
            Connections.Add(con);
            return con;
        }

        public static void Disconnect(CelesteNetConnection con) => Connections.Remove(con);

        internal static void Relay(byte[] bytes)
        {
            foreach (CelesteNetConnection con in Connections.ToList())
            {
                DataType data = Data.Read(bytes);
                if (data == null) continue;
                con.Received.Add(data);
                con.OnReceive?.Invoke(con, data);
            }
        }
    }
}

namespace Celeste.Mod.CelesteNet.DataTypes
{
    public abstract class DataType
    {
        public MetaType[] Meta = Array.Empty<MetaType>();

        internal static string IDOf(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DataType<>))
                    return (string)t.GetField("DataID").GetValue(null) ?? type.FullName;
            return type.FullName;
        }

        public virtual bool FilterHandle(DataContext ctx) => true;
        public virtual MetaType[] GenerateMeta(DataContext ctx) => Array.Empty<MetaType>();
        public virtual void FixupMeta(DataContext ctx) { }
        protected virtual void Read(CelesteNetBinaryReader reader) { }
        protected virtual void Write(CelesteNetBinaryWriter writer) { }
        internal void ReadBody(CelesteNetBinaryReader reader) => Read(reader);
        internal void WriteBody(CelesteNetBinaryWriter writer) => Write(writer);

        public T Get<T>(DataContext ctx) where T : MetaType => Meta.OfType<T>().FirstOrDefault();
    }

    public abstract class DataType<T> : DataType where T : DataType<T>
    {
        public static string DataID;
    }

    public class DataPlayerInfo : DataType<DataPlayerInfo>
    {
        static DataPlayerInfo() => DataID = "playerInfo";

        public uint ID;
    }

    public abstract class MetaType
    {
        public abstract void Read(DataContext ctx, CelesteNetBinaryReader reader);
        public abstract void Write(DataContext ctx, CelesteNetBinaryWriter writer);
    }

    /// <summary>The sending player, carried by ID and looked up on the other side.</summary>
    public class MetaPlayerPrivateState : MetaType
    {
        public DataPlayerInfo Player;

        private MetaPlayerPrivateState() { }
        public MetaPlayerPrivateState(DataPlayerInfo player) => Player = player;

        public override void Read(DataContext ctx, CelesteNetBinaryReader reader) => ctx.Players.TryGetValue(reader.ReadUInt32(), out Player);
        public override void Write(DataContext ctx, CelesteNetBinaryWriter writer) => writer.Write(Player?.ID ?? uint.MaxValue);

        public static implicit operator DataPlayerInfo(MetaPlayerPrivateState meta) => meta?.Player;
    }

    public class MetaBoundRef : MetaType
    {
        public string TypeBoundTo;
        public uint ID;
        public bool IsAlive;

        private MetaBoundRef() { }
        public MetaBoundRef(string type, uint id, bool isAlive) { TypeBoundTo = type; ID = id; IsAlive = isAlive; }

        public override void Read(DataContext ctx, CelesteNetBinaryReader reader) { TypeBoundTo = reader.ReadString(); ID = reader.ReadUInt32(); IsAlive = reader.ReadBoolean(); }
        public override void Write(DataContext ctx, CelesteNetBinaryWriter writer) { writer.Write(TypeBoundTo ?? ""); writer.Write(ID); writer.Write(IsAlive); }
    }
}

namespace Celeste.Mod.CelesteNet.Client
{
    public class CelesteNetClientModule : EverestModule
    {
        public static CelesteNetClientModule Instance;
        public CelesteNetClientContext Context;

        public CelesteNetClientModule()
        {
            Instance = this;
            Metadata = new EverestModuleMetadata { Name = "CelesteNet.Client", Version = new Version(2, 0, 0) };
        }

        public override void Load() { }
        public override void Unload() => Context?.Dispose();

        /// <summary>Connects to the relay as a new player.</summary>
        public CelesteNetClientContext Connect() => Context = new CelesteNetClientContext(new Game());
    }

    public class CelesteNetClient
    {
        public CelesteNetConnection Con;
        public DataPlayerInfo PlayerInfo => Con.PlayerInfo;
        public void Send(DataType data) => Con.Send(data);
    }

    /// <summary>Creates every CelesteNetGameComponent of the loaded mods and hands received data to their Handle methods.</summary>
    public class CelesteNetClientContext : IDisposable
    {
        public CelesteNetClient Client;
        private readonly List<(object Target, MethodInfo Method, Type DataType)> handlers = new();

        public CelesteNetClientContext(Game game)
        {
            Client = new CelesteNetClient { Con = CelesteNetRelay.Connect() };
            foreach (Type type in Everest.Modules.Select(m => m.GetType().Assembly).Distinct().SelectMany(a => a.GetTypes())
                         .Where(t => !t.IsAbstract && typeof(CelesteNetGameComponent).IsAssignableFrom(t)))
            {
                CelesteNetGameComponent component = (CelesteNetGameComponent)Activator.CreateInstance(type, this, game);
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == "Handle"))
                {
                    ParameterInfo[] ps = method.GetParameters();
                    if (ps.Length == 2 && ps[0].ParameterType == typeof(CelesteNetConnection) && typeof(DataType).IsAssignableFrom(ps[1].ParameterType))
                        handlers.Add((component, method, ps[1].ParameterType));
                }
            }
            Client.Con.OnReceive = Handle;
        }

        private void Handle(CelesteNetConnection con, DataType data)
        {
            foreach (var (target, method, dataType) in handlers.Where(h => h.DataType.IsInstanceOfType(data)))
                method.Invoke(target, new object[] { con, data });
        }

        public void Dispose() => CelesteNetRelay.Disconnect(Client.Con);
    }
}

namespace Celeste.Mod.CelesteNet.Client.Components
{
    public class CelesteNetGameComponent
    {
        public CelesteNetGameComponent(CelesteNetClientContext context, Game game) { }
    }
}

namespace Celeste.Mod.CelesteNet.Client.Entities
{
    /// <summary>Another player shown in the level.</summary>
    public class Ghost : Actor
    {
        public DataPlayerInfo PlayerInfo;
        public PlayerSprite Sprite;

        public Ghost(CelesteNetClientContext context, DataPlayerInfo playerInfo) : base(Vector2.Zero)
        {
            PlayerInfo = playerInfo;
            Collider = new Hitbox(8, 11, -4, -11);
            Add(Sprite = new PlayerSprite());
        }
    }
}
