using UnityEngine;

namespace Assets.Scripts.Common
{
	/// <summary>
	/// A kill condition under a mission task: counts the enemies killed while its task runs, up to the
	/// number its waves will spawn.
	/// </summary>
	public class KillQuantity : MonoBehaviour
	{
		int _quantity = -1;
		int _killed;
		bool _counting;

		public int Killed
		{
			get { return _killed; }
		}

		public bool Done
		{
			get { return _killed >= PreCalcQuantity(); }
		}

		/// <summary>
		/// Sum of the zombies and specials of the waves under this object, fixed on first call
		/// (ScenarioWave caches its own counts the same way); cancelled spawns are taken off later.
		/// </summary>
		public int PreCalcQuantity()
		{
			if (_quantity < 0)
			{
				_quantity = 0;
				foreach (ScenarioWave wave in GetComponentsInChildren<ScenarioWave>(true))
					_quantity += wave.GetQuantity() + wave.GetSpecialQuantity();
			}
			return _quantity;
		}

		void OnActivate()
		{
			PreCalcQuantity();
			if (!_counting)
			{
				_counting = true;
				Singleton.GameEvents.OnEnemyKill += OnEnemyKill;
			}
		}

		void OnDisable()
		{
			if (_counting && Singleton.Exists())
				Singleton.GameEvents.OnEnemyKill -= OnEnemyKill;
			_counting = false;
		}

		void OnEnemyKill(Character source, Unit unit, Weapon weapon, Consumable consumable)
		{
			if (_killed >= PreCalcQuantity())
				return;
			_killed++;
			if (Scene.Mission)
				Scene.Mission.killQuantityLeft--;
		}

		void OnCanceledSpawn(int count)
		{
			_quantity = Mathf.Max(0, PreCalcQuantity() - count);
			if (Scene.Mission)
				Scene.Mission.killQuantityLeft -= count;
		}
	}
}
