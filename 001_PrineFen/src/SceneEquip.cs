/*
 * Runs the equipment screen for one party member as a three-phase state machine: pick a slot, pick
 * an item for it, and, when the item is already worn by another member, confirm whether to take it
 * or swap. Each frame SceneUpdate dispatches to the current phase's handler, which refreshes the
 * info and status windows before reading input. The Start methods switch the phase, the command
 * help and which window is active. Item moves go through the party, and EquipFromInventory,
 * Unequip and the swap branch keep the inventory, the current character and any other wearer in
 * step. Leaving the scene refreshes the scene that opened it.
 */
using ValsaRel;
using Microsoft.Xna.Framework;

namespace PrineFen {
    class SceneEquip : SceneBase {
        private enum Phase { SlotSelection, EquipmentSelection, EquipConfirm }
        private Party party;
        private int characterIndex;
        private Phase phase;
        private WindowEquipment characterEquipmentWindow;
        private WindowInventory inventoryWindow;
        private WindowConfirmEquip equipConfirmWindow;
        private WindowEquipmentInfo equipmentInfoWindow;
        private WindowCharacterStatus characterStatusWindow;
        private SceneBase parent;

        /// <summary>
        /// Every use reads through characterIndex, so once LB or RB changes the index, all later
        /// reads point at the new member.
        /// </summary>
        private Character CurrentCharacter {
            get { return party.characters[characterIndex]; }
        }

        public SceneEquip(Game game, Party party, int characterIndex, SceneBase parent)
            : base(game) {
            this.title = "Equipment";
            this.party = party;
            this.characterIndex = characterIndex;
            this.parent = parent;
        }

        public override void Initialize() {
            base.Initialize();
            characterStatusWindow = new WindowCharacterStatus(Game, 48, 96, true);
            characterStatusWindow.Initialize();
            characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
            characterStatusWindow.LoadSideButtonsBumpers();
            Windows.Add(characterStatusWindow);

            // The equipment window sits 240 pixels right of the status window. It has to be built
            // before the inventory window, which takes the equipment window's current
            // EquipmentType as its first filter.
            characterEquipmentWindow = new WindowEquipment(Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            characterEquipmentWindow.Initialize();
            characterEquipmentWindow.ShowSelectionWhenNotActive();
            characterEquipmentWindow.Character = CurrentCharacter;
            characterEquipmentWindow.Active = true;
            characterEquipmentWindow.Opacity = 0;
            characterEquipmentWindow.Z += 10;
            Windows.Add(characterEquipmentWindow);

            equipmentInfoWindow = new WindowEquipmentInfo(Game, 648, 312);
            equipmentInfoWindow.Initialize();
            equipmentInfoWindow.Visible = false;
            Windows.Add(equipmentInfoWindow);

            // The inventory starts filtered to the highlighted slot's type and all weapon
            // categories; UpdatePhaseSlotSelection keeps that filter matched to the slot
            // afterwards.
            inventoryWindow = new WindowInventory(Game, 648, 96, characterEquipmentWindow.EquipmentType, WeaponCategory.ALL,party);
            inventoryWindow.Initialize();
            inventoryWindow.HideSelectionWhenNotActive();
            inventoryWindow.HideIndicatorWhenNotActive();
            inventoryWindow.CurrentCharacter = CurrentCharacter;
            Windows.Add(inventoryWindow);

            equipConfirmWindow = new WindowConfirmEquip(Game, 0, 0);
            equipConfirmWindow.Initialize();
            equipConfirmWindow.Center();
            equipConfirmWindow.Visible = false;
            Windows.Add(equipConfirmWindow);

            StartSlotSelection();
        }

        public override void SceneUpdate(GameTime gameTime) {
            base.SceneUpdate(gameTime);
            // The class id is pushed every frame, so the info window follows a change of
            // character.
            equipmentInfoWindow.ClassId = CurrentCharacter.characterClass.id;
            switch (phase) {
                case Phase.SlotSelection: UpdatePhaseSlotSelection(); break;
                case Phase.EquipmentSelection: UpdatePhaseEquipmentSelection(); break;
                case Phase.EquipConfirm: UpdatePhaseEquipConfirm(); break;
            }
        }

        private void RefreshEquipmentInfoWindowEquipmentData() {
            switch (phase) {
                case Phase.SlotSelection:
                    // In slot selection the info window shows the item in the highlighted slot,
                    // looked up by id in the weapon or protection table according to its type, and
                    // is cleared when the slot is empty.
                    if (characterEquipmentWindow.EquipmentObject != null) {
                        if (characterEquipmentWindow.EquipmentObject.EquipmentType() == EquipmentType.WEAPON) {
                            equipmentInfoWindow.EquipmentData = ((Hartacon)Game).db.WeaponData(((Weapon)characterEquipmentWindow.EquipmentObject).id);
                        }
                        else {
                            equipmentInfoWindow.EquipmentData = ((Hartacon)Game).db.ProtectionData(((Protection)characterEquipmentWindow.EquipmentObject).id);
                        }
                    } else {
                        equipmentInfoWindow.EquipmentData = null;
                    }
                    break;
                case Phase.EquipmentSelection:
                    // In item selection it shows the highlighted inventory entry; a null entry
                    // leaves the previously shown data in place.
                    if (inventoryWindow.EquipmentObject != null) {
                        if (inventoryWindow.EquipmentObject.EquipmentType() == EquipmentType.WEAPON) {
                            equipmentInfoWindow.EquipmentData = ((Hartacon)Game).db.WeaponData(((Weapon)inventoryWindow.EquipmentObject).id);
                        }
                        else {
                            equipmentInfoWindow.EquipmentData = ((Hartacon)Game).db.ProtectionData(((Protection)inventoryWindow.EquipmentObject).id);
                        }
                    }
                    break;

            }
        }

        private void RefreshCharacterStatusWindow() {
            switch (phase) {
                case Phase.SlotSelection:
                    characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                    break;
                case Phase.EquipmentSelection:
                    // Accessory slots come after five other slots in the equipment window, so
                    // Index - 5 gives the accessory slot (Index 6 means accessory 1); every other
                    // type passes -1.
                    int c = characterEquipmentWindow.EquipmentType == EquipmentType.ACCESSORY ? characterEquipmentWindow.Index - 5 : -1;
                    // Stats are previewed with the highlighted item only when the item is not
                    // already on this character; otherwise the window shows current stats.
                    if (party.WhichCharacterEquips(inventoryWindow.EquipmentObject) != CurrentCharacter) {
                        if (inventoryWindow.EquipmentObject.EquipmentType() == EquipmentType.WEAPON) {
                            characterStatusWindow.RefreshData(CurrentCharacter, ((Hartacon)Game).db.WeaponData(inventoryWindow.EquipmentObject.id), c, characterEquipmentWindow.EquipmentSlot);
                        }
                        else {
                            characterStatusWindow.RefreshData(CurrentCharacter, ((Hartacon)Game).db.ProtectionData(inventoryWindow.EquipmentObject.id), c, characterEquipmentWindow.EquipmentSlot);
                        }
                    }
                    else {
                        characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                    }
                    break;

            }
        }

        /// <summary>
        /// The item is first taken from where it is now: unequipped from the member wearing it, or
        /// removed from the inventory. Whatever the current character had in the target slot goes
        /// to the inventory, not to the former wearer; the swap choice in UpdatePhaseEquipConfirm
        /// covers that case.
        /// </summary>
        private void EquipFromInventory() {
            EquipmentItem equipment = inventoryWindow.EquipmentObject;
            int slotNumber = characterEquipmentWindow.EquipmentType == EquipmentType.ACCESSORY ? characterEquipmentWindow.Index - 5 : -1;
            if (party.WhichCharacterEquips(equipment) != null) {
                party.WhichCharacterEquips(equipment).Unequip(equipment);
            } else {
                party.inventory.Remove(equipment);
            }
            EquipmentItem replaced = CurrentCharacter.Equip(equipment, slotNumber);
            if (replaced != null) {
                party.inventory.Add(replaced);
            }
        }

        private void Unequip() {
            // Moves the item in the highlighted slot from the current character to the party
            // inventory; the only caller reaches this after checking that the slot is not empty.
            EquipmentItem equipment = characterEquipmentWindow.EquipmentObject;
            CurrentCharacter.Unequip(equipment);
            party.inventory.Add(equipment);
        }

        private void StartSlotSelection() {
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(a, "Change Equipment", Command.A));
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Character", Command.RB, Command.LB));
            phase = Phase.SlotSelection;
            characterEquipmentWindow.Active = true;
            equipmentInfoWindow.Show();
        }

        private void UpdatePhaseSlotSelection() {
            RefreshEquipmentInfoWindowEquipmentData();
            RefreshCharacterStatusWindow();
            if (inventoryWindow.EquipmentType != characterEquipmentWindow.EquipmentType) {
                inventoryWindow.EquipmentType = characterEquipmentWindow.EquipmentType;
            }
            // At most one input is handled per frame, checked in the order B, A, LB, RB.
            if (Input.Trigger(Command.B)||Click(Command.B)) {
                Exit();
            } else if (Input.Trigger(Command.A) || characterEquipmentWindow.SelectionClick || Click(Command.A)) {
                characterEquipmentWindow.Active = false;
                StartEquipmentSelection();
            } else if (Input.Trigger(Command.LB) || Click(Command.LB)) {
                // Steps back with wrap-around. For 3 members at index 0, (0 - 1) % 3 is -1 in C#
                // while (0 - 1 + 3) % 3 is 2, and the larger value 2 is taken; at index 2 both
                // give 1.
                characterIndex = System.Math.Max((characterIndex - 1) % party.characters.Count, (characterIndex - 1 + party.characters.Count) % party.characters.Count);
                // After a change of member, every window holding a character reference is pointed
                // at the new one.
                characterEquipmentWindow.Character = CurrentCharacter;
                characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                inventoryWindow.CurrentCharacter = CurrentCharacter;
            } else if (Input.Trigger(Command.RB) || Click(Command.RB)) {
                // Steps forward with wrap-around: index 2 of 3 becomes 0.
                characterIndex = (characterIndex + 1) % party.characters.Count;
                characterEquipmentWindow.Character = CurrentCharacter;
                characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                inventoryWindow.CurrentCharacter = CurrentCharacter;

            }
        }

        private void StartEquipmentSelection() {
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(a, "Equip", Command.A));
            phase = Phase.EquipmentSelection;
            inventoryWindow.Active = true;
            characterEquipmentWindow.Active = false;
        }

        private void UpdatePhaseEquipmentSelection() {
            RefreshEquipmentInfoWindowEquipmentData();
            RefreshCharacterStatusWindow();
            if (Input.Trigger(Command.B) || Click(Command.B)) {
                inventoryWindow.Active = false;
                StartSlotSelection();
            } else if (Input.Trigger(Command.A) || inventoryWindow.SelectionClick || Click(Command.A)) {
                if (inventoryWindow.EquipmentObject != null) {
                    // An entry with id 0 makes the press unequip the slot. If the slot is already
                    // empty, nothing happens and this phase stays open.
                    if (inventoryWindow.EquipmentObject.id == 0) {
                        if (characterEquipmentWindow.EquipmentObject != null) {
                            Unequip();
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            inventoryWindow.Refresh();
                            characterStatusWindow.Refresh();
                            inventoryWindow.Active = false;
                            StartSlotSelection();
                        }
                    }
                    else if (CurrentCharacter.CanEquip(inventoryWindow.EquipmentObject) && party.WhichCharacterEquips(inventoryWindow.EquipmentObject) != CurrentCharacter) {
                         // Reached only when the character can wear the item and does not already
                         // wear it; otherwise the press is ignored.
                         inventoryWindow.Active = false;
                        // An item worn by another member needs confirmation first, so the dialog
                        // receives the item, the accessory slot number and both characters. An
                        // item from the inventory is equipped at once.
                        if (party.WhichCharacterEquips(inventoryWindow.EquipmentObject) != null) {
                            equipConfirmWindow.RefreshData(inventoryWindow.EquipmentObject, characterEquipmentWindow.EquipmentType == EquipmentType.ACCESSORY ? characterEquipmentWindow.Index - 5 : -1, CurrentCharacter, party.WhichCharacterEquips(inventoryWindow.EquipmentObject));
                            StartEquipConfirm();
                        }
                        else {
                            EquipFromInventory();
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            inventoryWindow.Refresh();
                            StartSlotSelection();
                        }
                    }
                }
            }
        }

        private void StartEquipConfirm() {
            phase = Phase.EquipConfirm;
            // The overlay covers the other windows while the dialog is open; every way out of this
            // phase calls HideOverlay.
            Overlay(OverlayZ);
            equipConfirmWindow.Active = true;
            equipConfirmWindow.Show();
            ResetCommandHelp();
        }

        private void UpdatePhaseEquipConfirm() {
            if (Input.Trigger(Command.B)||Click(Command.B)) {
                // B returns to item selection, which reactivates the inventory, and closes the
                // dialog without moving anything.
                StartEquipmentSelection();
                equipConfirmWindow.Active = false;
                equipConfirmWindow.Hide();
                HideOverlay();
            } else if (Input.Trigger(Command.A) || equipConfirmWindow.SelectionClick || Click(Command.A)) {
                if (equipConfirmWindow.CurrentItemEnabled) {
                    switch (equipConfirmWindow.Index) {
                        case 0: {
                            // Choice 0 takes the item from the other member, and what the current
                            // character wore goes to the inventory.
                            EquipFromInventory();
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            equipConfirmWindow.Active = false;
                            equipConfirmWindow.Hide();
                            HideOverlay();
                        } break;
                        case 1: {
                            // Choice 1 swaps: the other member receives whatever the current
                            // character had in the target slot.
                            EquipmentItem equipment = inventoryWindow.EquipmentObject;
                            Character c = party.WhichCharacterEquips(equipment);
                            // The other member's slot number is read before Unequip, while the
                            // item is still in that slot; accessories again subtract 5 and other
                            // types use -1.
                            int slotNumber1 = equipment.EquipmentType() == EquipmentType.ACCESSORY ? c.EquipmentSlotNumber(equipment) - 5 : -1;
                            int slotNumber2 = characterEquipmentWindow.EquipmentType == EquipmentType.ACCESSORY ? characterEquipmentWindow.Index - 5 : -1;

                            c.Unequip(equipment);
                            EquipmentItem replaced = CurrentCharacter.Equip(equipment, slotNumber2);
                            // When the target slot was empty, nothing comes back and the other
                            // member simply loses the item.
                            if (replaced != null) {
                                c.Equip(replaced, slotNumber1);
                            }
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            equipConfirmWindow.Active = false;
                            equipConfirmWindow.Hide();
                            HideOverlay();
                        } break;
                    }
                    // Runs on every A press on an enabled choice in this phase. The dialog
                    // then closes back to slot selection.
                    inventoryWindow.Refresh();
                    StartSlotSelection();
                }
            }
        }

        public override void Exit() {
            base.Exit();
            // The parent is refreshed after this scene exits, so it shows the changed equipment.
            parent.Refresh();
        }
    }
}
