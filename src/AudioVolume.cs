/*
 * Keeps an AudioSource's volume equal to the product of a settings volume and a per-source volume,
 * and recomputes it whenever either property is set. Both start at 0, so the product is 0 until
 * both have been set.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class AudioVolume : MonoBehaviour
{
    public AudioSource audioSource;//Usually not need
    
    private float _settingVolume = 0;
    
    public float settingVolume
    {
        get
        { 
            return _settingVolume;
        }
        set
        {
            _settingVolume = value;

            // Example: settings 0.5 and volume 0.8 give 0.4. This uses audioSource, which Awake
            // fills, so it relies on Awake having run.
            audioSource.volume = settingVolume * volume;
        }
    }
    
    private float _volume = 0;
    public float volume
    {
        get 
        { 
            return _volume;
        }
        set
        { 
            _volume = value;

            audioSource.volume = settingVolume * volume;
        }
    }
    
    // Use this for initialization
    void Awake()
    {
        audioSource = GetComponent<AudioSource> ();
    }

    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
    }
}
