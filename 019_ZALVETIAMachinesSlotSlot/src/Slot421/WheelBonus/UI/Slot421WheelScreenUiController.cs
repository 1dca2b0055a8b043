/*
 * Thin layer over the wheel screen control that turns spin button clicks into the OnWheelStart
 * callback. The rest of its methods forward highlight, spin button and show or hide calls to the
 * control. Dispose removes the click subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.UI;

public class Slot421WheelScreenUiController : IDisposable
{
    private readonly Slot421WheelScreenUiControl _bonusGameScreen;
    
    public Action? OnWheelStart;
    
    public Slot421WheelScreenUiController(
        Slot421WheelScreenUiControl bonusGameScreen)
    {
        _bonusGameScreen = bonusGameScreen;
    }

    /// <summary>
    /// Each call adds another click subscription, so calling it twice makes OnWheelStart fire twice
    /// per click. It returns the wheel content container right away.
    /// </summary>
    public ContainerNode InitializeWheelUiAsync()
    {
        _bonusGameScreen.SpinButtonClicked += OnSpinButtonClicked;

        return _bonusGameScreen.WheelContainer;
    }
    
    /// <summary>
    /// Does nothing when no callback is set.
    /// </summary>
    private void OnSpinButtonClicked() => OnWheelStart?.Invoke();

    public void EnableSpinButton(bool isEnable) => _bonusGameScreen.ActivateSpinButton(isEnable);

    public void ShowWheelHighlight() => _bonusGameScreen.ShowHighlight();
    
    public Task HideWheelHighlightAsync(CancellationToken token) =>  _bonusGameScreen.HideHighlightAsync(token);
    
    public Task ShowWheelAsync(CancellationToken token) => _bonusGameScreen.ShowAsync(token);
    
    public Task HideWheelAsync(CancellationToken token) => _bonusGameScreen.HideAsync(token);

    public void Dispose()
    { 
        if (_bonusGameScreen != null)
        {
            _bonusGameScreen.SpinButtonClicked -= OnSpinButtonClicked;
        }
    }
}
