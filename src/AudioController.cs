/*
 * Maps each UI and card-game event to a named sound group played through MasterAudio, on one
 * shared component. Some methods stop every playing instance of their sound before playing it
 * again, so fast repeats restart the sound instead of stacking copies. Others only play, so
 * overlapping copies can sound together. CardSlide uses its flag to start or stop the slide sound.
 */
using MivoNor.Utils;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Controls game sounds
/// </summary>
public class AudioController : MonoSingleton<AudioController>
{
    public void ButtonTap()
    {
        // Stopping first means a quick double tap restarts the click instead of layering two
        // copies.
        MasterAudio.StopAllOfSound("ButtonAux");
        MasterAudio.PlaySound("ButtonAux");
    }

    /// <summary>
    /// The flag picks between two separate sound groups instead of one sound with a state.
    /// </summary>
    public void ButtonToggle(bool on)
    {
        if (on)
            MasterAudio.PlaySound("ButtonToggleOn");
        else
            MasterAudio.PlaySound("ButtonToggleOff");
    }

    public void LogoWink()
    {
        MasterAudio.PlaySound("LogoWink");
    }

    public void DeckSuccess()
    {
        MasterAudio.PlaySound("DeckSuccess");
    }

    public void ErrorMessage()
    {
        MasterAudio.StopAllOfSound("ErrorMessage");
        MasterAudio.PlaySound("ErrorMessage");
    }

    public void SwitchTabs()
    {
        MasterAudio.StopAllOfSound("SwitchTabs");
        MasterAudio.PlaySound("SwitchTabs");
    }

    public void ContainerExpand()
    {
        MasterAudio.StopAllOfSound("ContainerExpand");
        MasterAudio.PlaySound("ContainerExpand");
    }

    public void ContainerCollapse()
    {
        MasterAudio.StopAllOfSound("ContainerCollapse");
        MasterAudio.PlaySound("ContainerCollapse");
    }

    public void CardReveal()
    {
        MasterAudio.StopAllOfSound("CardReveal");
        MasterAudio.PlaySound("CardReveal");
    }

    public void CardDismiss()
    {
        MasterAudio.StopAllOfSound("CardDismiss");
        MasterAudio.PlaySound("CardDismiss");
    }

    /// <summary>
    /// No stop here, so repeated calls can overlap.
    /// </summary>
    public void VesselSlide()
    {
        MasterAudio.PlaySound("VesselSlide");
    }

    public void CardSlide(bool isSliding)
    {
        // Pass true when a slide begins and false when it ends; false stops every instance, so the
        // calls need not pair one-to-one.
        if (isSliding)
            MasterAudio.PlaySound("CardsSlide");
        else
            MasterAudio.StopAllOfSound("CardsSlide");
    }

    public void CupFill()
    {
        MasterAudio.PlaySound("CupFill");
    }

    public void CardDrawFinalKing()
    {
        MasterAudio.PlaySound("CardDrawFinalKing");
    }

    public void CardDrag()
    {
        MasterAudio.PlaySound("CardDrag");
    }

    public void CardFling()
    {
        // The sound name differs from the method name, so renaming the sound group means changing
        // this string.
        MasterAudio.PlaySound("FlingCard");
    }

    public void CardBounceWall()
    {
        MasterAudio.PlaySound("CardBounceWall");
    }

    public void CardBounceGlass()
    {
        MasterAudio.PlaySound("CardBounceGlass");
    }
}
