/*
 * Holds a map's pins and its street or satellite mode, and turns calls into events for
 * subscribers. Each public method raises its matching event, and nothing happens when no handler
 * is subscribed.
 */
using Lightning.MAUI.Core.Services.Models.Claims;
namespace Lightning.MAUI.UI.Components;

public class CustomMap
{
    public List<ClaimPin> CustomPins { get; set; } = new();
    public CustomMapType CustomType { get; private set; } = CustomMapType.Street;
            
    public event EventHandler? ToggleMapType;
        
    public event EventHandler<Claim>? PinClickedHandler;
    
    public event EventHandler? MapClickedHandler;
    
    public event EventHandler? DeselectAnnotationHandler;
    

    public void ToggleMap()
    {
        // The mode flips before ToggleMapType fires, so handlers read the new mode from
        // CustomType.
        CustomType = CustomType == CustomMapType.Street 
            ? CustomMapType.Satellite 
            : CustomMapType.Street;
        
        ToggleMapType?.Invoke(this, EventArgs.Empty);
    }
    
    public void PinClicked(ClaimPin pin)
    {
        // A pin with no claim raises no event.
        if(pin.Claim is null)
            return;
        
        PinClickedHandler?.Invoke(this, pin.Claim);
    }
    
    public void OnMapClicked()
    {
        MapClickedHandler?.Invoke(this, EventArgs.Empty);
    }

    public void DeselectAnnotation()
    {
        DeselectAnnotationHandler?.Invoke(this, EventArgs.Empty);
    }
}
