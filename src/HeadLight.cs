/*
 * Runs a head lamp whose charge is the equipped Item's Condition. ToggleEquip stores the item,
 * shows or hides the lamp and its panel, and switches the lamp on when charge remains. Each Update
 * then recomputes whether the charge allows light, drains it while the lamp is on, and handles the
 * light key.
 */
using UnityEngine;

public sealed class HeadLight : MonoBehaviour
{
		[SerializeField]
		private float batteryPowerConsumptionPerSecond = 0.028f;

		[Header("Light")]

		public Light M_Light;

		private Item _headLightItemInInventory;

		public bool _lightEnabled;
		public bool _working;

		public void ToggleEquip(Item headLightItemInInventory)
		{
				_headLightItemInInventory = headLightItemInInventory;
				gameObject.SetActive(_headLightItemInInventory);
				
				if (_headLightItemInInventory)
				{
					Global.code.uiCombat.ShowHeadLightPenal();
					_working = _headLightItemInInventory && _headLightItemInInventory.Condition > 0f;
				}
				else
				{
					Global.code.uiCombat.HideHeadLightPenal();
				}
		}

		private void CalculateLightEnabled()
		{
				_lightEnabled = _headLightItemInInventory && _headLightItemInInventory.Condition > 0f;
				// The light shows only when the charge allows it and the lamp is switched on.
				if (_lightEnabled && _working)
				{
						if (!M_Light.enabled)
						{
								M_Light.enabled = true;
						}
				}
				else if (M_Light.enabled)
				{
						M_Light.enabled = false;
				}
		}

		/// <summary>
		/// A drain that would reach zero empties the battery and turns the lamp off.
		/// </summary>
		private void ConsumeBatteryPower()
		{
				if (!_lightEnabled) {
						return;
				}
				
				if (!_headLightItemInInventory) {
						return;
				}

				if (_headLightItemInInventory.Condition - batteryPowerConsumptionPerSecond * Time.deltaTime <= 0) {
						_headLightItemInInventory.Condition = 0.0f;
						_lightEnabled = false;
						_working = false;
				} else {
						// The empty check above runs whether or not the lamp is switched on.
						if (_working) {
								_headLightItemInInventory.Condition -= batteryPowerConsumptionPerSecond * Time.deltaTime;
						}
				}
		}

		private void ToggleHeadLight()
		{
				if (!_lightEnabled){
						return;
				}

				if (!_headLightItemInInventory){
						return;
				}
				
				if (InputManager.Instance.LightPressed && !Global.code.OnGUI)
				{
						if (_working)
						{
								_working = false;
						}
						else
						{
								// _lightEnabled is always true here because of the early return
								// above.
								_working = _lightEnabled;
						}
				}
		}

		public void Update()
		{
				// Charge is checked before draining, so a drain that empties the battery turns the
				// light off on the following Update.
				CalculateLightEnabled();

				ConsumeBatteryPower();

				ToggleHeadLight();
		}
}
