/*
 * Network packet for one nail swing: only the direction goes through the stream, while the sending
 * player travels as metadata and is restored in FixupMeta. Packets without a player are filtered
 * out before handling.
 */
using Celeste.Mod.CelesteNet;
using Celeste.Mod.CelesteNet.DataTypes;
using Microsoft.Xna.Framework;
using Celeste.Mod.Core;

namespace Celeste.Mod.Ixsalia.CelesteNet;

public class NailData : DataType<NailData>
{
    static NailData()
    {
        DataID = "Ixsalia/NailData/0";
    }

    public DataPlayerInfo Player;
    public uint HitGhostID;
    public Vector2 NailDir;

    public int Version;

    public NailData() { }

    public NailData(DataPlayerInfo player, Vector2 nailDir)
    {
        Player = player;

        NailDir = nailDir;
    }

    public override bool FilterHandle(DataContext ctx) => Player != null;

    public override MetaType[] GenerateMeta(DataContext ctx) => new MetaType[]
    {
        new MetaPlayerPrivateState(Player),
        // Referencing the sending player.
        new MetaBoundRef(DataType<DataPlayerInfo>.DataID, (uint) (Player is null ? -1 : (int) Player.ID), true),

    };

    public override void FixupMeta(DataContext ctx)
    {
        Player = Get<MetaPlayerPrivateState>(ctx);
        var boundRef = Get<MetaBoundRef>(ctx);
        // With no player, -1 cast to uint gives uint.MaxValue as the bound ID; otherwise it is the
        // resolved player's ID.
        boundRef.ID = (uint) (Player is null ? -1 : (int) Player.ID);
    }

    /// <summary>
    /// Read and Write must stay symmetric; both carry only NailDir.
    /// </summary>
    protected override void Read(CelesteNetBinaryReader reader) => NailDir = reader.ReadVector2();

    protected override void Write(CelesteNetBinaryWriter writer) => writer.Write(NailDir);
}
