/*
 * Registers this composition's topic-plane renderers and cube objects with the shared
 * TopicCubeManager singleton when it wakes. Half a second later it refills the TopicsManager's
 * sprite-plane list with this composition's planes and raises that manager's NewTopicSprites flag.
 * Start raises the static OnInitializeCubes event. The public methods turn cube and topic-plane
 * renderers on and pass cube-touch resets to the BoxClick component on the topic manager's object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CubeCompositionInit : MonoBehaviour
{

    public List<MeshRenderer> _topicPlanesRenderer;

    public List<GameObject> _topicCubes;

    public TopicsManager topicManager;

    public static event System.Action OnInitializeCubes;

    void Update()
    {

    }

    void Awake()
    {
        // TopicCubeManager.instance must already exist when this Awake runs, and this assignment
        // overwrites any topicManager set in the inspector.
        topicManager = TopicCubeManager.instance.topicManager;
        SetElementsToTopicCubeManager();
        StartCoroutine(UpdateSpritePlaneinTopicManager());
    }

    void Start()
    {
        OnInitializeCubes.Invoke();
    }

    private void SetElementsToTopicCubeManager()
    {

        // Entries are appended, never replaced, so every composition that wakes adds its items to
        // the manager's shared lists.
        foreach (var t in _topicPlanesRenderer)
        {
            TopicCubeManager.instance._topicPlanesRenderer.Add(t);
        }

        foreach (var c in _topicCubes)
        {
            TopicCubeManager.instance._topicCubes.Add(c);
        }
    }


    public void UpdateSprites()
    {
        StartCoroutine(UpdateSpritePlaneinTopicManager());
    }
    IEnumerator UpdateSpritePlaneinTopicManager()
    {
        yield return new WaitForSeconds(0.5f);
        topicManager._spritePlanes.Clear();
        foreach (MeshRenderer renderer in _topicPlanesRenderer)
        {
            topicManager._spritePlanes.Add(renderer.gameObject);
        }
        // The flag is raised only after the list is fully rebuilt, so whatever reads it sees the
        // complete set of planes.
        topicManager.NewTopicSprites = true;
    }

    public void RenderAllCubes()
    {
        foreach (var cube in _topicCubes)
            cube.GetComponent<MeshRenderer>().enabled = true;
    }

    public void ShowAllTopics()
    {
        // The count is fixed at four, so the list needs at least four renderers or indexing
        // throws.
        for (int i = 0; i < 4; i++)
        {
            _topicPlanesRenderer[i].enabled = true;
        }
    }

    IEnumerator ShowTopic(int i)
    {

        yield return new WaitForSeconds(0.1f);
        // An out-of-range index is ignored here, unlike ShowOneTopic, which indexes directly.
        if (i < _topicPlanesRenderer.Count)
        {
            _topicPlanesRenderer[i].enabled = true;

        }
    }

    public void ShowOneTopic(int i)
    {
        _topicPlanesRenderer[i].enabled = true;
    }

    public void ResetCubeTouch(int id)
    {
        // A BoxClick component must sit on the same GameObject as topicManager.
        topicManager.transform.GetComponent<BoxClick>().ResetCubeTouch(id);
    }

}
