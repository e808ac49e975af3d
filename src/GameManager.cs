/*
 * Keeps the kill count and its label, starts two one-time escalations when kills pass their
 * thresholds, and after the player's death waits for Space to reload the current scene. Enemies
 * call IncrementKillCounter as they die; the player calls GameOver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{

    [SerializeField]
    private Text _killText;
    private int _kills = 0;

    [SerializeField]
    private Text _gameOverText;
    private bool _listeningForRestartInput = false;

    [SerializeField]
    private int killsToLightsEffect;
    private bool _startedLightsEffect = false;

    [SerializeField]
    private int killsToSpeedEffect;
    private bool _startedSuperZombiesEffect = false;

    public GameObject lightsContainer;

    public Transform spawnersContainer;


    // Start is called before the first frame update
    void Start()
    {   
        _listeningForRestartInput = false;
        _gameOverText.gameObject.SetActive(false);
    }

    void Update()
    {
        
        if(_listeningForRestartInput) {
            if(Input.GetKeyDown(KeyCode.Space)) {
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
    }

    public void IncrementKillCounter () {
        _kills ++;
        _killText.text = "kills: " + _kills;

        // Uses > so the effect starts one kill past the threshold: killsToLightsEffect 10 triggers
        // on the 11th kill; the flag keeps it to a single run.
        if(!_startedLightsEffect && _kills > killsToLightsEffect) {
            _startedLightsEffect = true;
            StartCoroutine(LightsEffect());
        }

        if(!_startedSuperZombiesEffect && _kills > killsToSpeedEffect) {
            _startedSuperZombiesEffect = true;
            SuperZombiesEffect();
        }
    }

    public IEnumerator LightsEffect() {
        
        // Ten cycles of two seconds lit then 0.3 seconds dark, about 23 seconds in all, after
        // which the lights stay off.
        for(int i = 0; i < 10; i++) {
            yield return new WaitForSeconds(2f);
            lightsContainer.SetActive(false);
            yield return new WaitForSeconds(0.3f);
            lightsContainer.SetActive(true);
        }
        lightsContainer.SetActive(false);
    }

    public void SuperZombiesEffect() {
        // Iterating a Transform visits its direct children only; children without an EnemySpawner
        // are skipped.
        foreach (Transform spawnerTransform in spawnersContainer) 
        {
            EnemySpawner spawner = spawnerTransform.GetComponent<EnemySpawner>();
            if(spawner) {
                spawner.SetDoubleZombieSpeed();
            }
        }
    }
    
    public void GameOver () {
        _gameOverText.gameObject.SetActive(true);
        _listeningForRestartInput = true;
    }

    
}
