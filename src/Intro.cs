/*
 * Holds two particle effect roots; StartParticlesFx2 plays every ParticleSystem found on the
 * second root and its active children.
 */
using UnityEngine;

public class Intro : MonoBehaviour {
    
    public GameObject particlesFx1;
    public GameObject particlesFx2;
    
    public void StartParticlesFx1(){
    }
    
    public void StartParticlesFx2(){
        foreach(ParticleSystem particles in particlesFx2.GetComponentsInChildren<ParticleSystem>()){
            particles.Play();
        }
    }
}
