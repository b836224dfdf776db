
/// <summary>
/// When the reels stop, if the hero-trigger view instance fetched in Init exists and has flagged a
/// pending selection, this asks it to show the hero select screen, then yields one frame at a time
/// while its showing flag stays set. The flow continues only once that flag clears. Init must
/// therefore run before ReelsHaveStopped.
/// </summary>
public class SuperMonkeyHeroSelectionFlow : FlowMechanics
{
    [System.Serializable]
    public class Settings
    {
    }

    public Settings _settings = new Settings();

    public SuperMonkeyBonusTriggerView _model { get; set; }

    public SuperMonkeyHeroSelectionFlow()
        : base()
    {
    }

    public override void Init(SlotMachineFlow flow)
    {
        base.Init(flow);

        _model = SuperMonkeyBonusTriggerView.instance;
    }

    public override System.Collections.IEnumerator ReelsHaveStopped()
    {
        if (_model != null)
        {
            if (_model._willShowMonkeySelectTrigger)
            {
                _model.ShowSelectNewHero(true);
            }

            while (_model._showingHeroSelect)
            {
                yield return null;
            }
        }
    }
}
