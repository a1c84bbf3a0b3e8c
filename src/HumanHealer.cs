using UnityEngine;

/// <summary>
/// Handles healing the infected player.
/// </summary>
public class HumanHealer : MonoBehaviour
{
	
    private Human _human = null;
    private ParticleSystem _effect = null;
    private float _elapsed = 0;

    public ParticleSystem HealEffect;
    public float HealthToHeal = 100;
    public float Duration = 1; // How long the healing takes

    // Use this for initialization
    void Start()
    {
        _human = GetComponent<Human>();
        _effect = Instantiate(HealEffect) as ParticleSystem;
        _effect.transform.parent = transform;
        _effect.transform.localPosition = Vector3.zero;

        // Survivors get the whole amount at once, and the component removes itself on its first
        // frame.
        if (_human is Survivor)
        {
            _human.Health += HealthToHeal;
            Done();
        }
    }


    // Update is called once per frame
    void Update()
    {
		// HealthToHeal is spread evenly over Duration; healing stops once Duration has passed.
		_human.Health += Time.deltaTime * (HealthToHeal / Duration);
		_elapsed += Time.deltaTime;
		
		if (_elapsed > Duration)
		{
			Done();
		}
    }

    /// <summary>
    /// Healing is done - remove the effect and this component.
    /// </summary>
    void Done()
    {
        Destroy(_effect.gameObject);
        Destroy(this);
    }
}
