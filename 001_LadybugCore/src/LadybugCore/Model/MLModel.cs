namespace LadybugCore.Model
{
    public enum MLModelType
    {
        SmartSlider,
        PCC,
    }
}
