/*
 * Map scene module whose overrides each just call the TallenorSceneModuleBase implementation. It
 * adds no data, signals or sub-modules of its own, so it behaves like the base module.
 */
using ZenmeNia;

public class MapSceneModule : TallenorSceneModuleBase
{
    protected override void InitDatas()
    {
        base.InitDatas();
    }

    protected override void CleanDatas()
    {
        base.CleanDatas();
    }

    protected override void InitSignals()
    {
        base.InitSignals();
    }

    protected override void CleanSignals()
    {
        base.CleanSignals();
    }

    protected override void InitSubModules()
    {
        base.InitSubModules();
    }

    protected override void CleanSubModules()
    {
        base.CleanSubModules();
    }
}
