/*
 * Extends SimpleSoundHelper with clips assigned in the inspector and one Play method per clip.
 * Each method forwards to the base class's PlayCustomSound, PlayLoopingSound or PlayMusic. Most
 * are one-shot effects with a volume that defaults to 1. Lobby music goes through PlayMusic, while
 * the result-calculation and opponent-search sounds go through PlayLoopingSound.
 */
using Assets.Platform.SimpleSound.Scripts;
using UnityEngine;

public class SimpleSoundHelperKS : SimpleSoundHelper
{
    /// <summary>
    /// Space only adds a gap in the inspector, splitting the clips into groups.
    /// </summary>
    [Space(20)]
    [SerializeField] private AudioClip scrollingButton;
    [SerializeField] private AudioClip selected;

    /// <summary>
    /// Clips for the joker, hint, undo and magnet actions.
    /// </summary>
    [Space(20)]
    [SerializeField] private AudioClip jokerPressed;
    [SerializeField] private AudioClip jokerTableuSelected;
    [SerializeField] private AudioClip jokerBombFall;
    [SerializeField] private AudioClip jokerBombExplode;
    [SerializeField] private AudioClip jokerCardReveal;
    [SerializeField] private AudioClip hintPressed;
    [SerializeField] private AudioClip undoPressed;
    [SerializeField] private AudioClip magnetActivated;
    [SerializeField] private AudioClip magnetDeactivated;

    /// <summary>
    /// Clips for cards landing and for the magnet effect itself.
    /// </summary>
    [SerializeField] private AudioClip kingLanding;
    [SerializeField] private AudioClip foundationLanding;
    [SerializeField] private AudioClip foundationLandingAce;

    [SerializeField] private AudioClip magnetEffect;

    /// <summary>
    /// Clips for lead changes, collecting XP and score, and revealing cards.
    /// </summary>
    [Space(20)]
    [SerializeField] private AudioClip playerLeadSound;
    [SerializeField] private AudioClip opponentLeadSound;
    [SerializeField] private AudioClip collectXpSound;
    [SerializeField] private AudioClip collectScoreSound;
    [SerializeField] private AudioClip revealCardSound;

    [Space(20)]
    [SerializeField] private AudioClip matchFoundSound;

    /// <summary>
    /// Clips for the result screen and level-up sequence, plus the win music.
    /// </summary>
    [Space(20)]
    [SerializeField] private AudioClip resultScoreCalculating;
    [SerializeField] private AudioClip resultXPCalculating;
    [SerializeField] private AudioClip winnerHighlight;
    [SerializeField] private AudioClip levelUpOpenning;
    [SerializeField] private AudioClip levelUpReward;
    [SerializeField] private AudioClip tableauMatch;
    [SerializeField] private AudioClip winMusic;

    [Space(20)]
    [SerializeField] private AudioClip lobbyMusic;

    /// <summary>
    /// The search clip loops; the clips after it cover level-up items, rings, the safe and the end
    /// of the game.
    /// </summary>
    [Space(20)]
    [SerializeField] private AudioClip _searchingOpponent;

    [SerializeField] private AudioClip _levelUpItemCollect;
    [SerializeField] private AudioClip _levelUpItemAppear;
    [SerializeField] private AudioClip _ringRewarded;

    [SerializeField] private AudioClip _safeSpinning;
    [SerializeField] private AudioClip _doorOpen;
    [SerializeField] private AudioClip _ringCollect;

    [SerializeField] private AudioClip _endGame;

    public void PlayWinMusic(float customVolume = 1)
    {
        PlayCustomSound(winMusic, customVolume);
    }

    public void PlayLevelUpOpenning(float customVolume = 1)
    {
        PlayCustomSound(levelUpOpenning, customVolume);
    }

    /// <summary>
    /// Loops the XP clip for the caller's duration through PlayLoopingSound, which is called with
    /// only the clip and duration.
    /// </summary>
    public void PlayXPCalculating(float duration, float customVolume = 1)
    {
        PlayLoopingSound(resultXPCalculating, duration);
    }

    /// <summary>
    /// Loops the score clip for the caller's duration in the same way, with the same two arguments.
    /// </summary>
    public void PlayScoreCalculating(float duration, float customVolume = 1)
    {
        PlayLoopingSound(resultScoreCalculating, duration);
    }

    public void PlayWinnerHighlight(float customVolume = 1)
    {
        PlayCustomSound(winnerHighlight, customVolume);
    }

    public void PlayMatchFound(float customVolume = 1)
    {
        PlayCustomSound(matchFoundSound, customVolume);
    }

    public void PlayRevealCard(float customVolume = 1)
    {
        PlayCustomSound(revealCardSound, customVolume);
    }

    public void PlayCollectScore(float customVolume = 1)
    {
        PlayCustomSound(collectScoreSound, customVolume);
    }

    public void PlayCollectXp(float customVolume = 1)
    {
        PlayCustomSound(collectXpSound, customVolume);
    }

    public void PlayOpponentLead(float customVolume = 1)
    {
        PlayCustomSound(opponentLeadSound, customVolume);
    }

    public void PlayPlayerLead(float customVolume = 1)
    {
        PlayCustomSound(playerLeadSound, customVolume);
    }

    public void PlayScrollingButton(float customVolume = 1)
    {
        PlayCustomSound(scrollingButton, customVolume);
    }

    public void PlaySelected(float customVolume = 1)
    {
        PlayCustomSound(selected, customVolume);
    }

    public void PlayHintPressed(float customVolume = 1)
    {
        PlayCustomSound(hintPressed, customVolume);
    }

    public void PlayJokerPressed(float customVolume = 1)
    {
        PlayCustomSound(jokerPressed, customVolume);
    }

    public void PlayJokerTableuSelected(float customVolume = 1)
    {
        PlayCustomSound(jokerTableuSelected, customVolume);
    }

    public void PlayJokerBombFall(float customVolume = 1)
    {
        PlayCustomSound(jokerBombFall, customVolume);
    }

    public void PlayJokerBombExplode(float customVolume = 1)
    {
        PlayCustomSound(jokerBombExplode, customVolume);
    }

    public void PlayJokerCardReveal(float customVolume = 1)
    {
        PlayCustomSound(jokerCardReveal, customVolume);
    }

    public void PlayUndoPressed(float customVolume = 1)
    {
        PlayCustomSound(undoPressed, customVolume);
    }

    public void PlayMagnetActivated(float customVolume = 1)
    {
        PlayCustomSound(magnetActivated, customVolume);
    }

    public void PlayMagnetDeactivated(float customVolume = 1)
    {
        PlayCustomSound(magnetDeactivated, customVolume);
    }

    public void PlayKingLanding(float customVolume = 1)
    {
        PlayCustomSound(kingLanding, customVolume);
    }

    public void PlayFoundationLanding(float customVolume = 1)
    {
        PlayCustomSound(foundationLanding, customVolume);
    }

    public void PlayFoundationLandingAce(float customVolume = 1)
    {
        PlayCustomSound(foundationLandingAce, customVolume);
    }

    /// <summary>
    /// Plays the magnetEffect clip.
    /// </summary>
    public void PlayMagnetAttractCard(float customVolume = 1)
    {
        PlayCustomSound(magnetEffect, customVolume);
    }

    public void PlayLevelUpReward(float customVolume = 1)
    {
        PlayCustomSound(levelUpReward, customVolume);
    }

    public void PlayTableauMatch(float customVolume = 1)
    {
        PlayCustomSound(tableauMatch, customVolume);
    }

    /// <summary>
    /// Goes through PlayMusic rather than PlayCustomSound.
    /// </summary>
    public void PlayLobbyMusic(float customVolume = 1)
    {
        PlayMusic(lobbyMusic, customVolume);
    }

    /// <summary>
    /// Unlike the calculating sounds, passes a fixed duration of 1000 together with the volume.
    /// </summary>
    public void PlaySearchingOpponent(float customVolume = 1)
    {
        PlayLoopingSound(_searchingOpponent, 1000, customVolume);
    }

    public void PlayLevelUpItemAppear(float customVolume = 1)
    {
        PlayCustomSound(_levelUpItemAppear, customVolume);
    }

    public void PlayLevelUpItemCollect(float customVolume = 1)
    {
        PlayCustomSound(_levelUpItemCollect, customVolume);
    }

    public void PlayRingRewarded(float customVolume = 1)
    {
        PlayCustomSound(_ringRewarded, customVolume);
    }

    public void PlaySafeSpinning(float customVolume = 1)
    {
        PlayCustomSound(_safeSpinning, customVolume);
    }

    /// <summary>
    /// Plays the _doorOpen clip.
    /// </summary>
    public void PlaySafeDoorOpen(float customVolume = 1)
    {
        PlayCustomSound(_doorOpen, customVolume);
    }

    public void PlayRingCollect(float customVolume = 1)
    {
        PlayCustomSound(_ringCollect, customVolume);
    }

    public void PlayEndGame(float customVolume = 1)
    {
        PlayCustomSound(_endGame, customVolume);
    }
}
