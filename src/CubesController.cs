/*
 * Drives the cube group's animator through Appear and Disappear triggers and switches topic-plane
 * renderers on and off. ExplosionTopic waits, plays one cube's particle explosion, then starts
 * ShowTopic, which reveals the matching plane 0.1 seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class CubesController : MonoBehaviour {

	public Animator _cubesAnimator;

	public List<string> _topics;
	public List<MeshRenderer> _topicPlanesRenderer;
	public List<ParticleSystem> _topicCubesExplosions;

    // Use this for initialization
    void Start () {
        _topics = new List<string>(4);
	}
	
	// Update is called once per frame
	void Update () {

	}

	public void Appear(){
		// Clearing the opposite trigger keeps a still-pending Disappear from firing after this
		// Appear; Disappear does the same in reverse.
		_cubesAnimator.ResetTrigger("Disappear");
		_cubesAnimator.SetTrigger("Appear");
		
	}
	
	public void Disappear(){
		_cubesAnimator.ResetTrigger("Appear");
		_cubesAnimator.SetTrigger("Disappear");
	}

	public void SetNewTopics(string topic1, string topic2, string topic3, string topic4){

    }

	public void UpdateMaterialsFromTopcis(){

    }

    public void ShowAllTopics(){
		// This loop always touches four entries, while HideAllTopics follows the list's actual
		// count.
		for (int i = 0; i < 4; i++) {
			_topicPlanesRenderer[i].enabled = true;
		}

	}

	public void HideAllTopics(){
		for (int i = 0; i < _topicPlanesRenderer.Count; i++) {
			_topicPlanesRenderer[i].enabled = false;
		}
		
	}

	IEnumerator ExplosionTopic( int i, float waitTime ){
		
		yield return new WaitForSeconds(waitTime);
		// An index past the end of the explosion list does nothing, and no plane is shown.
		if( i < _topicCubesExplosions.Count ) {
			_topicCubesExplosions[i].Play();
			StartCoroutine( ShowTopic(i) );
		}
	}

	IEnumerator ShowTopic(int i){

		yield return new WaitForSeconds(0.1f);
		if( i < _topicPlanesRenderer.Count ) _topicPlanesRenderer[i].enabled = true;

	}
}
