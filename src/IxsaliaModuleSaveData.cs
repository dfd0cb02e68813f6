/*
 * Declares the module's save data type, adding no members of its own.
 */
namespace Celeste.Mod.Ixsalia;

public class IxsaliaModuleSaveData : EverestModuleSaveData;
