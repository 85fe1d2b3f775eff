/*
 * Holds one particle system for the opponent and one for the player, and plays either one,
 * children included, when asked.
 */
using UnityEngine;

public class GamePlayScoreParticlesHolder : MonoBehaviour
{
    [SerializeField]
    ParticleSystem opponentParticles;
    
    [SerializeField]
    ParticleSystem playerParticles;
    public void ShotOpponentParticles()
    {
        opponentParticles.Play(true);
    }
    
    public void ShotPlayerParticles()
    {
        playerParticles.Play(true);
    }
}
