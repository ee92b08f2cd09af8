/*
 * Adds up to six virtual inventory slots, driven by number keys 4 to 9 and shown in an on-screen
 * panel. Update reads the keys and sends each press to HandleSlotKey, which retrieves from an
 * occupied slot or stores the held item in an empty one. Storing gets the grabbed object through
 * reflection, asks the game to equip it into the first occupied standard slot, then records it in
 * virtualSlots. OnGUI and Update both size themselves from GetDisplayCount. SetStatus feeds a
 * short message that OnGUI shows while Update counts its timer down.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace FirstREPOPlugin
{
    [BepInPlugin("com.custom.virtualinventoryslots", "Virtual Inventory Slots", "1.0.0")]
    public class VirtualInventorySlotsPlugin : BaseUnityPlugin
    {
        // =====================================================
        // Config options
        // =====================================================

        private ConfigEntry<bool> enabledConfig;
        /// <summary>
        /// Limited to 1 to 6 by the config range; GetDisplayCount clamps it again before use.
        /// </summary>
        private ConfigEntry<int> extraSlotsConfig;

        // =====================================================
        // Virtual slots
        // =====================================================

        private readonly ItemEquippable[] virtualSlots = new ItemEquippable[6];

        // =====================================================
        // Reflection
        // =====================================================

        private static FieldInfo grabbedObjectField;

        // =====================================================
        // Status message system
        // =====================================================

        private string statusMessage = "";
        private float statusMessageTimer = 0f;

        // =====================================================
        // Initialization
        // =====================================================

        private void Awake()
        {
            enabledConfig = Config.Bind(
                "General",
                "Enabled",
                true,
                "Enable or disable virtual inventory slots.");

            extraSlotsConfig = Config.Bind(
                "General",
                "AdditionalSlots",
                3,
                new ConfigDescription(
                    "Number of additional virtual slots.",
                    new AcceptableValueRange<int>(1, 6)));

            // The held object is kept in a non-public field, so it is read by reflection; if the
            // lookup fails this stays null and storing reports an error instead of throwing.
            grabbedObjectField = typeof(PhysGrabber).GetField(
                "grabbedPhysGrabObject",
                BindingFlags.NonPublic | BindingFlags.Instance);

            Logger.LogInfo("Virtual Inventory Slots loaded.");
        }

        // =====================================================
        // Main logic
        // =====================================================

        private void Update()
        {
            // Nothing runs until both game singletons exist, including the status timer countdown,
            // which stays frozen until then.
            if (Inventory.instance == null ||
                PhysGrabber.instance == null)
                return;

            int displayCount = GetDisplayCount();

            for (int i = 0; i < displayCount; i++)
            {
                // KeyCode values for Alpha4 to Alpha9 are consecutive, so slot 0 maps to key 4 and
                // slot 5 to key 9.
                KeyCode key = KeyCode.Alpha4 + i;

                if (Input.GetKeyDown(key))
                {
                    HandleSlotKey(i);
                }

                // Remove destroyed items
                if (virtualSlots[i] == null)
                {
                    // Unity's overloaded == treats a destroyed object as null, so this swaps a
                    // destroyed reference for a real null.
                    virtualSlots[i] = null;
                }
            }

            // Countdown message timer
            if (statusMessageTimer > 0)
            {
                statusMessageTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Returns whichever is larger: the configured slot count, or one past the highest occupied
        /// slot; with 3 configured and an item in index 4 it returns 5, so stored items stay
        /// visible and their keys still work after the setting is lowered.
        /// </summary>
        private int GetDisplayCount()
        {
            // The clamp keeps loops over this count inside the six-entry array, even if the config
            // value falls outside its range.
            int configured = Mathf.Clamp(extraSlotsConfig.Value, 1, 6);
            int used = 0;

            for (int i = 0; i < virtualSlots.Length; i++)
            {
                if (virtualSlots[i] != null)
                {
                    used = i + 1;
                }
            }

            return Mathf.Max(configured, used);
        }

        private void HandleSlotKey(int index)
        {
            if (index < 0 || index >= virtualSlots.Length)
                return;

            ItemEquippable storedItem = virtualSlots[index];

            // Retrieval runs even when the mod is disabled; only storing checks the Enabled
            // switch.
            if (storedItem != null)
            {
                RetrieveItem(index);
                return;
            }

            if (!enabledConfig.Value)
                return;

            StoreHeldItem(index);
        }

        // =====================================================
        // Store item
        // =====================================================

        private void StoreHeldItem(int index)
        {
            PhysGrabber grabber = PhysGrabber.instance;

            // Each check below sets its own status message and stops, so a failed store never
            // changes virtualSlots.
            if (grabber == null || !grabber.grabbed)
            {
                SetStatus("Hold an item first.");
                return;
            }

            if (grabbedObjectField == null)
            {
                SetStatus("Could not find held item.");
                return;
            }

            PhysGrabObject grabbedObject =
                grabbedObjectField.GetValue(grabber) as PhysGrabObject;

            if (grabbedObject == null)
            {
                SetStatus("No valid held item.");
                return;
            }

            ItemEquippable equippable =
                grabbedObject.GetComponent<ItemEquippable>();

            if (equippable == null)
            {
                SetStatus("This item cannot be stored.");
                return;
            }

            // Never store items that are already equipped
            if (equippable.IsEquipped())
            {
                SetStatus("This item cannot be stored.");
                return;
            }

            // Need an occupied standard slot to request the equip
            int realSlotIndex = FindOccupiedStandardSlot();

            if (realSlotIndex < 0)
            {
                SetStatus("Equip at least one normal slot first.");
                return;
            }

            // The equip request is made for the grabber's network view; the held object is
            // released only after it is sent.
            equippable.RequestEquip(
                realSlotIndex,
                grabber.photonView.ViewID);

            grabber.ReleaseObject(-1, 0.1f);

            virtualSlots[index] = equippable;

            SetStatus(
                "Stored in virtual slot " +
                (index + 1));

            Logger.LogInfo(
                "Stored virtual slot " +
                (index + 1));
        }

        /// <summary>
        /// Scans spots in list order and returns the first non-null occupied index, so [empty,
        /// occupied, occupied] gives 1; returns -1 when none is occupied or the list is empty.
        /// </summary>
        private int FindOccupiedStandardSlot()
        {
            List<InventorySpot> spots =
                Inventory.instance.GetAllSpots();

            for (int i = 0; i < spots.Count; i++)
            {
                InventorySpot spot = spots[i];

                if (spot != null &&
                    spot.IsOccupied())
                {
                    return i;
                }
            }

            return -1;
        }

        // =====================================================
        // Retrieve item
        // =====================================================

        private void RetrieveItem(int index)
        {
            ItemEquippable equippable =
                virtualSlots[index];

            if (equippable == null)
            {
                virtualSlots[index] = null;
                return;
            }

            // If the game already removed it, clear the record
            if (!equippable.IsEquipped())
            {
                virtualSlots[index] = null;
                SetStatus("Virtual slot is empty.");
                return;
            }

            PhysGrabber grabber =
                PhysGrabber.instance;

            // Release currently held item first
            if (grabber != null &&
                grabber.grabbed)
            {
                grabber.ReleaseObject(-1, 0.1f);
            }

            // Let the game handle unequipping
            equippable.RequestUnequip();

            // The record is cleared as soon as the request is sent, without waiting for the
            // unequip to finish, which is why the message says "Retrieving".
            virtualSlots[index] = null;

            SetStatus(
                "Retrieving virtual slot " +
                (index + 1));

            Logger.LogInfo(
                "Retrieved virtual slot " +
                (index + 1));
        }

        // =====================================================
        // GUI
        // =====================================================

        private void SetStatus(string message)
        {
            statusMessage = message;
            // Each call overwrites the previous message and restarts the three-second display
            // time, which Update counts down.
            statusMessageTimer = 3f;

            Logger.LogInfo(message);
        }

        private void OnGUI()
        {
            if (Inventory.instance == null)
                return;

            int displayCount = GetDisplayCount();

            float width = 250f;
            float rowHeight = 28f;
            // 38 pixels for the title and enabled line, plus 28 per slot row; 3 rows give a
            // 122-pixel panel.
            float height = 38f + displayCount * rowHeight;

            // Anchors the panel to the bottom-right corner, 20 pixels from the right edge and 35
            // from the bottom.
            float x = Screen.width - width - 20f;
            float y = Screen.height - height - 35f;

            GUI.Box(
                new Rect(x, y, width, height),
                "Virtual Inventory");

            // Always drawn, even when the mod is disabled, so the player sees that keys still
            // retrieve.
            GUI.Label(
                new Rect(x + 10f, y + 23f, width - 20f, 20f),
                enabledConfig.Value
                    ? "Enabled"
                    : "Disabled (retrieve still available)");

            for (int i = 0; i < displayCount; i++)
            {
                ItemEquippable item =
                    virtualSlots[i];

                // Shows the GameObject's name; for a destroyed item Unity's == gives null, so the
                // row reads "(Empty)".
                string itemName =
                    item != null
                        ? item.gameObject.name
                        : "(Empty)";

                GUI.Label(
                    new Rect(
                        x + 10f,
                        y + 43f + i * rowHeight,
                        width - 20f,
                        22f),
                    (i + 4) +
                    " : " +
                    itemName);
            }

            if (statusMessageTimer > 0f)
            {
                // The status box sits just above the panel and is 10 pixels wider on each side.
                GUI.Box(
                    new Rect(
                        x - 10f,
                        y - 35f,
                        width + 20f,
                        28f),
                    statusMessage);
            }
        }
    }
}
