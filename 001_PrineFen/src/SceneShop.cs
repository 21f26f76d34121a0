/*
 * Runs an equipment shop scene in which the player picks Buy or Sell, browses items by category,
 * and confirms a purchase or sale that changes the shared Party's gold, inventory and equipment.
 * Initialize must run before any update, because every handler uses the windows it creates and
 * adds to Windows. Each frame, SceneUpdate handles character switching first, then refreshes the
 * status comparison, then calls the handler for the current Phase. Each Start method sets the
 * phase, shows and activates that phase's windows and rebuilds the command help, and each
 * UpdatePhase method reads A, B or clicks and calls the next Start method.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using ValsaRel;

namespace PrineFen
{
    class SceneShop : SceneBase
    {
        /// <summary>
        /// Top-level state of the scene; SceneUpdate calls exactly one handler per frame based on
        /// this value, and only the Start methods change it.
        /// </summary>
        enum Phase
        {
            ModeSelection,
            BuySelection,
            SellSelection,
            /// <summary>
            /// The two Confirm phases are modal: UpdateInput ignores LB/RB in them, so the
            /// character cannot change while a confirm window is open.
            /// </summary>
            ConfirmBuy,
            ConfirmSell,
        }

        /// <summary>
        /// Chooses what sits beside the shop list during BuySelection: the item info window
        /// (ShopView) or the character status and equipment windows (StatusView). It is never reset
        /// after the constructor, so going back to mode selection and buying again restores the
        /// last view.
        /// </summary>
        enum SubPhase
        {
            ShopView,
            StatusView
        }

        Phase phase;
        SubPhase subPhase;

        /// <summary>
        /// One confirm window object is rebuilt for each confirmation; the previous one is removed
        /// from Windows before the new one is added, so Windows never holds more than one of each.
        /// </summary>
        WindowCharacterSelectH characterSelectWindow;
        WindowCommand shopModeWindow;
        WindowCategorySelect categoryWindow;
        WindowEquipmentInfo equipmentInfoWindow;
        WindowShopEquipment shopEquipmentWindow;
        WindowShopInventory inventoryWindow;
        WindowConfimBuy buyAndEquipConfirmWindow;
        WindowConfirm sellConfirmWindow;

        // Party Status Windows
        WindowCharacterStatus characterStatusWindow;
        WindowEquipment equipmentWindow;

        WindowGold goldWindow;

        Party party;
        /// <summary>
        /// Index into party.characters. LB/RB move it with wraparound. CurrentCharacter reads it
        /// only when the party is not empty.
        /// </summary>
        int characterIndex;
        /// <summary>
        /// equipmentType and weaponCategory together are the filter passed to the shop and
        /// inventory windows. For non-weapon types, weaponCategory keeps whatever value it last
        /// had.
        /// </summary>
        EquipmentType equipmentType;
        WeaponCategory weaponCategory;
        /// <summary>
        /// The scene that opened the shop; Exit refreshes it because this scene changes the Party
        /// they share.
        /// </summary>
        SceneBase parent;
        /// <summary>
        /// Passed unchanged to WindowShopEquipment when it is built and not read anywhere else
        /// here.
        /// </summary>
        int shopLevel;

        public SceneShop(Microsoft.Xna.Framework.Game game, Party party, int characterIndex, int shopLevel, SceneBase parent)
            : base(game)
        {
            this.title = "Equipment Shop";
            this.parent = parent;
            this.party = party;
            this.characterIndex = characterIndex;
            this.shopLevel = shopLevel;
            // Weapon with Knuckle matches category index 0, "Knuckles", which is where the
            // category window starts and what categoryWindowIndex is set to at the end of
            // Initialize.
            this.equipmentType = EquipmentType.Weapon;
            this.weaponCategory = WeaponCategory.Knuckle;
            this.subPhase = SubPhase.ShopView;
        }

        /// <summary>
        /// Returns null for an empty party; callers that dereference it, such as the confirm-buy
        /// handler and UpdateCharacterStatusWindow, either check for null or run only after an item
        /// was picked.
        /// </summary>
        Character CurrentCharacter
        {
            get
            {
                if (party.characters.Count > 0) return party.characters[characterIndex];
                else return null;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Character Select Window
            this.characterSelectWindow = new WindowCharacterSelectH(this.Game, 24, 96, 6, this.party);
            this.characterSelectWindow.Initialize();
            // Highlights the character that was passed in, so the shop opens on the same character
            // the caller had selected.
            this.characterSelectWindow.Index = this.characterIndex;
            this.characterSelectWindow.LoadSideButtonsBumpers();

            this.Windows.Add(characterSelectWindow);

            // Mode Selection Window
            List<String> commands = new List<String>() { "Buy", "Sell" };
            // The Buy/Sell list; UpdatePhaseModeSelection treats index 0 as Buy and any other
            // index as Sell, so the order of commands matters.
            this.shopModeWindow = new WindowCommand(this.Game, 24, 216, 144, 48, 144, 24, 1, commands.Count, commands, false);
            this.shopModeWindow.Initialize();

            this.Windows.Add(shopModeWindow);

            // Category Select Window
            List<String> equipmentCategories = new List<String>() { "Knuckles", "Swords", "Bows", "Spears", "Axes", "Staves", "Hammers", "Knives", "Shields", "Armors", "Helmets", "Boots", "Accessories" };
            this.categoryWindow = new WindowCategorySelect(this.Game, 24, 216, equipmentCategories.Count, equipmentCategories);
            this.categoryWindow.Initialize();
            this.categoryWindow.Visible = false;

            this.Windows.Add(categoryWindow);

            // Gold Window
            this.goldWindow = new WindowGold(this.Game, 24, 596, party.gold);
            this.goldWindow.Initialize();

            this.Windows.Add(goldWindow);

            // Equipment Info Window
            this.equipmentInfoWindow = new WindowEquipmentInfo(this.Game, 1448, 216);
            this.equipmentInfoWindow.Initialize();
            this.equipmentInfoWindow.Visible = false;
            this.equipmentInfoWindow.autoPositioning = true;
            this.equipmentInfoWindow.showPosition = new Point(648, 216);
            this.equipmentInfoWindow.hidePosition = new Point(1448, 216);

            this.Windows.Add(equipmentInfoWindow);

            // Shop Equipment Window
            this.shopEquipmentWindow = new WindowShopEquipment(this.Game, 228, 216, this.equipmentType, this.weaponCategory, this.party, this.shopLevel, this.equipmentInfoWindow);
            this.shopEquipmentWindow.Initialize();
            this.shopEquipmentWindow.HideSelectionWhenNotActive();
            this.shopEquipmentWindow.HideIndicatorWhenNotActive();
            this.shopEquipmentWindow.CurrentCharacter = this.CurrentCharacter;
            // categoryWindow.Category is read right after the category window is initialised, so
            // the first title names the first label, "Knuckles". UpdateCategory rewrites the title
            // whenever the category changes.
            this.shopEquipmentWindow.title = "<< SHOP - " + this.categoryWindow.Category + " >>";
            this.shopEquipmentWindow.LoadSideButtons();
            this.shopEquipmentWindow.Visible = false;

            this.Windows.Add(this.shopEquipmentWindow);

            // Inventory Equipment Window
            this.inventoryWindow = new WindowShopInventory(this.Game, 228, 216, this.equipmentType, this.weaponCategory, this.party, this.equipmentInfoWindow);
            this.inventoryWindow.Initialize();
            this.inventoryWindow.HideSelectionWhenNotActive();
            this.inventoryWindow.HideIndicatorWhenNotActive();
            this.inventoryWindow.title = "<< INVENTORY - " + this.categoryWindow.Category + " >>";
            this.inventoryWindow.LoadSideButtons();
            this.inventoryWindow.Visible = false;

            this.Windows.Add(inventoryWindow);

            // Character Status Window
            this.characterStatusWindow = new WindowCharacterStatus(this.Game, 1448, 192, true);
            this.characterStatusWindow.Initialize();
            this.characterStatusWindow.hidePosition = new Point(1448, 192);
            this.characterStatusWindow.showPosition = new Point(648, 192);
            this.characterStatusWindow.autoPositioning = true;
            // Starts with no comparison item (null, -1, null). UpdateCharacterStatusWindow
            // replaces this every frame.
            this.characterStatusWindow.RefreshData(this.CurrentCharacter, null, -1, null);

            this.Windows.Add(this.characterStatusWindow);

            // Equipment Status Window
            this.equipmentWindow = new WindowEquipment(this.Game, this.characterStatusWindow.Position.X + 252, this.characterStatusWindow.Position.Y + 12);
            this.equipmentWindow.Initialize();
            this.equipmentWindow.Character = this.CurrentCharacter;
            this.equipmentWindow.Opacity = 0;
            this.equipmentWindow.HideIndicatorWhenNotActive();
            // Index -1 means no equipment slot is highlighted. UpdateCharacterStatusWindow sets a
            // real slot only while buying an item.
            this.equipmentWindow.Index = -1;
            // Raised 10 above its default Z so it layers over the status window it overlaps.
            this.equipmentWindow.Z = this.equipmentWindow.Z + 10;
            this.equipmentWindow.autoPositioning = true;
            this.equipmentWindow.showPosition = new Point(this.characterStatusWindow.Position.X + 240 - 800, this.characterStatusWindow.Position.Y + 12);
            this.equipmentWindow.hidePosition = new Point(this.characterStatusWindow.Position.X + 240, this.characterStatusWindow.Position.Y + 12);

            this.Windows.Add(this.equipmentWindow);

            this.StartModeSelection();

            // Syncs the last-applied category with the category window's starting index 0, so
            // UpdateCategory does not refresh the lists until the player actually moves.
            this.categoryWindowIndex = 0;
        }

        void StartModeSelection()
        {
            this.phase = Phase.ModeSelection;

            this.shopModeWindow.Show();
            this.shopModeWindow.Active = true;

            this.ResetCommandHelp();
            this.CommandHelpListAdd(new CommandHelp(this.lbrb, "Change Character", Command.RB, Command.LB));
        }

        /// <summary>
        /// B is checked before A, so if both arrive in the same frame the scene exits rather than
        /// opening a mode.
        /// </summary>
        void UpdatePhaseModeSelection()
        {
            if (!Input.Trigger(Command.B) && !this.Click(Command.B))
            {
                if (Input.Trigger(Command.A) || this.shopModeWindow.SelectionClick || this.Click(Command.A))
                {
                    this.shopModeWindow.Active = false;
                    this.shopModeWindow.Hide();

                    if (this.shopModeWindow.Index == 0)
                    {
                        this.StartBuySelection();
                    }
                    else
                    {
                        this.StartSellSelection();
                    }
                }
            }
            else
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Also used to come back from ConfirmBuy. It reshows the list and restores whichever side
        /// view subPhase holds, because the confirm step and the B path hide windows.
        /// </summary>
        void StartBuySelection()
        {
            this.phase = Phase.BuySelection;

            this.shopEquipmentWindow.Active = true;
            this.shopEquipmentWindow.Show();
            this.categoryWindow.Show();
            if (this.subPhase == SubPhase.ShopView)
            {
                this.equipmentInfoWindow.Show();
                this.characterStatusWindow.Visible = false;
                this.equipmentWindow.Visible = false;
            }
            else
            {
                this.equipmentInfoWindow.Visible = false;
                this.characterStatusWindow.Show();
                this.equipmentWindow.Show();
            }

            // Re-greys the characters who cannot equip the currently highlighted shop item,
            // because the highlighted item may differ from when the window was last refreshed.
            this.RefreshCharacterSelectWindow();

            this.ResetCommandHelp();
            this.CommandHelpListAdd(new CommandHelp(this.lbrb, "Change Character", Command.RB, Command.LB));
            this.CommandHelpListAdd(new CommandHelp(this.dLeftRight, "Change Category", Command.Right, Command.Left));
            this.CommandHelpListAdd(new CommandHelp(this.ltrt, "Equipment/Character", Command.RT, Command.LT));
        }

        /// <summary>
        /// At most one action runs per frame, in priority order B, then LT/RT, then A.
        /// </summary>
        void UpdatePhaseBuySelection()
        {
            // The category is updated first, so the info window below already shows the newly
            // selected category's item in the same frame.
            this.UpdateCategory();

            this.equipmentInfoWindow.EquipmentData = this.shopEquipmentWindow.EquipmentData;

            if (Input.Trigger(Command.B) || this.Click(Command.B))
            {
                this.shopEquipmentWindow.Active = false;
                this.shopEquipmentWindow.Hide();
                this.equipmentInfoWindow.Hide();
                // Both status windows are hidden whatever subPhase is, so the view switch does not
                // leave them visible in mode selection.
                this.characterStatusWindow.Hide();
                this.equipmentWindow.Hide();
                this.categoryWindow.Hide();

                // A plain Refresh, with no CanEquip pass, so no character is left greyed out while
                // back in mode selection.
                this.characterSelectWindow.Refresh();

                this.StartModeSelection();
            }
            else if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT) || this.Click(Command.LT) || this.Click(Command.RT))
            {
                if (subPhase == SubPhase.ShopView)
                {
                    this.characterStatusWindow.Show();
                    this.equipmentWindow.Show();
                    this.equipmentInfoWindow.Hide();

                    subPhase = SubPhase.StatusView;
                }
                else
                {
                    this.characterStatusWindow.Hide();
                    this.equipmentWindow.Hide();
                    this.equipmentInfoWindow.Show();

                    subPhase = SubPhase.ShopView;
                }
            }
            else if (Input.Trigger(Command.A) || this.shopEquipmentWindow.SelectionClick || this.Click(Command.A))
            {
                // A purchase opens only when an item is highlighted and the party can afford it;
                // for example, a price of 300 with 300 gold passes, because the test is
                // less-than-or-equal.
                if (this.shopEquipmentWindow.EquipmentData != null && this.shopEquipmentWindow.EquipmentData.price <= this.party.gold)
                {
                    this.StartConfirmBuySelection();
                }
            }
        }

        /// <summary>
        /// Unlike buying, selling always shows the info window and has no status view toggle, so no
        /// LT/RT help entry is added.
        /// </summary>
        void StartSellSelection()
        {
            this.phase = Phase.SellSelection;

            this.inventoryWindow.Active = true;
            this.inventoryWindow.Show();
            this.equipmentInfoWindow.Show();
            this.categoryWindow.Show();

            this.ResetCommandHelp();
            this.CommandHelpListAdd(new CommandHelp(this.lbrb, "Change Character", Command.RB, Command.LB));
            this.CommandHelpListAdd(new CommandHelp(this.dLeftRight, "Change Category", Command.Right, Command.Left));
        }

        void UpdatePhaseSellSelection()
        {
            this.UpdateCategory();

            this.equipmentInfoWindow.EquipmentData = this.inventoryWindow.EquipmentData;

            if (Input.Trigger(Command.B) || this.Click(Command.B))
            {
                this.inventoryWindow.Active = false;
                this.inventoryWindow.Hide();
                this.categoryWindow.Hide();
                this.equipmentInfoWindow.Hide();

                this.StartModeSelection();
            }
            else if (Input.Trigger(Command.A) || this.inventoryWindow.SelectionClick || this.Click(Command.A))
            {
                // EquipmentObject is the actual owned item, not its data. An empty category gives
                // null, and then A does nothing.
                if (this.inventoryWindow.EquipmentObject != null)
                {
                    this.inventoryWindow.Active = false;
                    this.StartConfirmSellSelection();
                }
            }
        }

        /// <summary>
        /// The confirm window is built with the highlighted item, the current character and the
        /// gold at this moment. Re-creating it each time keeps those values current.
        /// </summary>
        void StartConfirmBuySelection()
        {
            this.phase = Phase.ConfirmBuy;

            // Puts the overlay at OverlayZ to mark the confirm window as modal. Every path out of
            // ConfirmBuy calls HideOverlay before it returns to BuySelection.
            this.Overlay(OverlayZ);

            if (buyAndEquipConfirmWindow != null)
            {
                this.Windows.Remove(buyAndEquipConfirmWindow);
            }
            this.buyAndEquipConfirmWindow = new WindowConfimBuy(this.Game, 500, 100, shopEquipmentWindow.EquipmentData, CurrentCharacter, party.gold);
            this.buyAndEquipConfirmWindow.Initialize();
            this.buyAndEquipConfirmWindow.Active = true;
            this.buyAndEquipConfirmWindow.HideIndicatorWhenNotActive();
            this.buyAndEquipConfirmWindow.HideSelectionWhenNotActive();
            this.buyAndEquipConfirmWindow.Center();

            this.Windows.Add(buyAndEquipConfirmWindow);

            this.shopEquipmentWindow.Active = false;

            this.ResetCommandHelp();
        }

        /// <summary>
        /// shopEquipmentWindow.EquipmentData is still the item the confirm window was built with,
        /// because the list was made inactive when this phase started.
        /// </summary>
        void UpdatePhaseConfirmBuy()
        {
            if (Input.Trigger(Command.B) || this.Click(Command.B))
            {
                this.buyAndEquipConfirmWindow.Hide();
                this.buyAndEquipConfirmWindow.Active = false;
                this.HideOverlay();
                StartBuySelection();
            }
            else if (Input.Trigger(Command.A) || this.buyAndEquipConfirmWindow.SelectionClick || this.Click(Command.A))
            {
                // A disabled option ignores A, and the scene stays in ConfirmBuy until B or a
                // valid choice.
                if (this.buyAndEquipConfirmWindow.CurrentItemEnabled)
                {
                    // buy item
                    if (this.shopEquipmentWindow.EquipmentData.type == EquipmentType.Weapon)
                    {
                        // A new equipment object is built from the shop data on each purchase, so
                        // buying the same entry twice gives two separate items.
                        Weapon weapon = new Weapon((WeaponData) this.shopEquipmentWindow.EquipmentData, this.Game);
                        // equip item, swap out existing equipment
                        if (this.buyAndEquipConfirmWindow.Index == 1)
                        {
                            EquipmentItem oldEquipment = this.CurrentCharacter.Equip(weapon, -1);
                            if (oldEquipment != null) this.party.inventory.Add(oldEquipment);
                        }
                        else
                        {
                            // add item to inventory
                            this.party.inventory.Add(weapon);
                        }
                    }
                    else
                    {
                        Protection protection = new Protection((ProtectionData) this.shopEquipmentWindow.EquipmentData, this.Game);
                        // equip item, swap out existing equipment
                        if (this.buyAndEquipConfirmWindow.Index == 1)
                        {
                            EquipmentItem oldEquipment = this.CurrentCharacter.Equip(protection, -1);
                            if (oldEquipment != null) this.party.inventory.Add(oldEquipment);
                        }
                        else
                        {
                            // add item to inventory
                            this.party.inventory.Add(protection);
                        }
                    }

                    // Both views are refreshed before the gold changes, because the inventory and
                    // equipped slots have just changed.
                    this.inventoryWindow.RefreshData();
                    this.equipmentWindow.RefreshEquipmentSlots();
                    // subtract gold
                    this.party.gold -= this.shopEquipmentWindow.EquipmentData.price;

                    this.goldWindow.Gold = this.party.gold;

                    this.buyAndEquipConfirmWindow.Hide();
                    this.buyAndEquipConfirmWindow.Active = false;
                    this.HideOverlay();

                    this.StartBuySelection();
                }
            }
        }

        /// <summary>
        /// Selling is the mirror of buying, with the same overlay and remove-then-rebuild step.
        /// This confirm is a generic Yes/No window, while buying uses a window that knows the item.
        /// </summary>
        void StartConfirmSellSelection()
        {
            this.phase = Phase.ConfirmSell;

            this.Overlay(OverlayZ);
            if (sellConfirmWindow != null)
            {
                this.Windows.Remove(this.sellConfirmWindow);
            }
            List<string> question = new List<string>();
            question.Add("Are you sure?");
            List<string> options = new List<string>();
            options.Add("Yes");
            options.Add("No");
            this.sellConfirmWindow = new WindowConfirm(this.Game, 500, 200, 400, question, options);
            this.sellConfirmWindow.Initialize();
            this.sellConfirmWindow.Active = true;
            this.sellConfirmWindow.HideIndicatorWhenNotActive();
            this.sellConfirmWindow.HideSelectionWhenNotActive();
            this.sellConfirmWindow.Center();
            this.sellConfirmWindow.Show();

            this.Windows.Add(sellConfirmWindow);

            // The inventory list was already made inactive by UpdatePhaseSellSelection before this
            // was called.
            this.shopEquipmentWindow.Active = false;

            this.ResetCommandHelp();
        }

        /// <summary>
        /// Options are Yes (index 0) and No (index 1), in the order they are added in
        /// StartConfirmSellSelection.
        /// </summary>
        void UpdatePhaseConfirmSell()
        {
            if (Input.Trigger(Command.B) || this.Click(Command.B))
            {
                this.sellConfirmWindow.Hide();
                this.sellConfirmWindow.Active = false;
                this.HideOverlay();
                this.StartSellSelection();
            }
            else if (Input.Trigger(Command.A) || this.sellConfirmWindow.SelectionClick || this.Click(Command.A))
            {
                switch (this.sellConfirmWindow.Index)
                {

                    case 0: // yes
                        // The price times the sell rate is cast to int, which drops any fraction;
                        // a product of 37.5 adds 37 gold. Gold is credited while EquipmentObject
                        // still points to the sold item.
                        this.party.gold += (int)(GameValues.SELL_RATE * this.inventoryWindow.EquipmentObject.Price());
                        this.goldWindow.Gold = this.party.gold;

                        // A sold item may be in the shared inventory or equipped on a party
                        // member. A null owner means the inventory, otherwise the item is
                        // unequipped from its owner. In both cases RefreshData runs only after
                        // removal, because the selection can point to a different item after it.
                        Character character = this.party.WhichCharacterEquips(this.inventoryWindow.EquipmentObject);
                        if (character == null)
                        {
                            this.party.inventory.Remove(this.inventoryWindow.EquipmentObject);
                            this.inventoryWindow.RefreshData();
                        }
                        else
                        {
                            character.Unequip(this.inventoryWindow.EquipmentObject);
                            this.inventoryWindow.RefreshData();
                        }
                        this.sellConfirmWindow.Hide();
                        this.sellConfirmWindow.Active = false;
                        this.HideOverlay();

                        this.StartSellSelection();
                        break;

                    case 1: // no
                        this.sellConfirmWindow.Hide();
                        this.sellConfirmWindow.Active = false;
                        this.HideOverlay();
                        this.StartSellSelection();
                        break;
                }
            }
        }

        public override void SceneUpdate(GameTime gameTime)
        {
            // UpdateInput runs before the phase handler, so a character switch is applied before
            // the status comparison and any buy/sell step use CurrentCharacter in this frame.
            base.SceneUpdate(gameTime);

            this.UpdateInput(gameTime);
            this.UpdateCharacterStatusWindow();

            if (this.CurrentCharacter != null)
            {
                // Gives the info window the current class id on every frame, so a character switch
                // is reflected without any extra call.
                this.equipmentInfoWindow.ClassId = this.CurrentCharacter.characterClass.id;
            }

            switch (this.phase)
            {
                case Phase.ModeSelection:
                    this.UpdatePhaseModeSelection();
                    break;

                case Phase.BuySelection:
                    this.UpdatePhaseBuySelection();
                    break;

                case Phase.SellSelection:
                    this.UpdatePhaseSellSelection();
                    break;

                case Phase.ConfirmBuy:
                    this.UpdatePhaseConfirmBuy();
                    break;

                case Phase.ConfirmSell:
                    this.UpdatePhaseConfirmSell();
                    break;

            }
        }

        /// <summary>
        /// Switching is blocked during both confirm phases, so the character a confirm window was
        /// built for stays the one that receives an equipped purchase.
        /// </summary>
        void UpdateInput(GameTime gameTime)
        {
            if (this.phase != Phase.ConfirmBuy && this.phase != Phase.ConfirmSell)
            {
                if (Input.Trigger(Command.RB) || this.Click(Command.RB))
                {
                    if (this.party.characters.Count > 0)
                    {
                        // Adding Count before the modulo keeps the left side non-negative, because
                        // C# % keeps the sign of the dividend. With 4 characters, RB from 3 gives
                        // (3+4+1)%4 = 0 and LB from 0 gives (0+4-1)%4 = 3.
                        this.characterIndex = (this.characterIndex + this.party.characters.Count + 1) % this.party.characters.Count;
                        this.characterSelectWindow.Index = this.characterIndex;
                        // Only the shop list and the equipment window are told about the switch
                        // here; the status window gets the new character through
                        // UpdateCharacterStatusWindow in the same frame.
                        this.shopEquipmentWindow.CurrentCharacter = this.CurrentCharacter;
                        this.equipmentWindow.Character = this.CurrentCharacter;
                    }
                }
                else if (Input.Trigger(Command.LB) || this.Click(Command.LB))
                {
                    if (this.party.characters.Count > 0)
                    {
                        this.characterIndex = (this.characterIndex + this.party.characters.Count - 1) % this.party.characters.Count;
                        this.characterSelectWindow.Index = this.characterIndex;
                        this.shopEquipmentWindow.CurrentCharacter = this.CurrentCharacter;
                        this.equipmentWindow.Character = this.CurrentCharacter;
                    }
                }
            }
        }

        /// <summary>
        /// The category index that was last applied to the lists, kept so that the filters and
        /// titles are rebuilt only when the selection actually changes, not every frame.
        /// </summary>
        int categoryWindowIndex;
        private void UpdateCategory()
        {
            if (Input.Repeat(Command.Right) || this.Click(Command.Right))
            {
                // Unlike character switching, category moves clamp and do not wrap; Right at index
                // 12 stays at 12, and Left at 0 stays at 0.
                this.categoryWindow.Index = Math.Min(this.categoryWindow.Index + 1, this.categoryWindow.Categories.Count - 1);
            }
            else if (Input.Repeat(Command.Left) || this.Click(Command.Left))
            {
                this.categoryWindow.Index = Math.Max(this.categoryWindow.Index - 1, 0);
            }

            if (this.categoryWindow.Index != this.categoryWindowIndex)
            {
                this.categoryWindowIndex = this.categoryWindow.Index;
                switch (this.categoryWindow.Index)
                {
                    case 0:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Knuckle;
                        break;
                    case 1:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Sword;
                        break;
                    // The case numbers follow the label order in Initialize.
                    case 2:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Bow;
                        break;
                    case 3:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Spear;
                        break;
                    case 4:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Axe;
                        break;
                    case 5:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Staff;
                        break;
                    case 6:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Hammer;
                        break;
                    case 7:
                        this.equipmentType = EquipmentType.Weapon;
                        this.weaponCategory = WeaponCategory.Knife;
                        break;
                    // The cases from here on are non-weapon types, and weaponCategory is left as
                    // it was.
                    case 8:
                        this.equipmentType = EquipmentType.Shield;
                        break;
                    case 9:
                        this.equipmentType = EquipmentType.Armor;
                        break;
                    case 10:
                        this.equipmentType = EquipmentType.Helmet;
                        break;
                    case 11:
                        this.equipmentType = EquipmentType.Boots;
                        break;
                    case 12:
                        this.equipmentType = EquipmentType.Accessory;
                        break;
                }

                // The shop window filters by both values, while the inventory window takes them as
                // separate properties. Both titles use the label the category window now shows.
                this.shopEquipmentWindow.RefreshData(this.weaponCategory, this.equipmentType);
                this.shopEquipmentWindow.title = "<< SHOP - " + this.categoryWindow.Category + " >>";

                this.inventoryWindow.EquipmentType = this.equipmentType;
                this.inventoryWindow.WeaponCategory = this.weaponCategory;
                this.inventoryWindow.title = "<< INVENTORY - " + this.categoryWindow.Category + " >>";
                // The highlighted shop item changes with the category, so whether each character
                // can equip it is checked again. This also runs while selling, and it still uses
                // the shop list's item.
                this.RefreshCharacterSelectWindow();
            }
        }

        /// <summary>
        /// Refresh runs first, and then each character is enabled or greyed. Characters beyond the
        /// party count are left as Refresh leaves them.
        /// </summary>
        void RefreshCharacterSelectWindow()
        {
            this.characterSelectWindow.Refresh();
            for (int i = 0; i < this.party.characters.Count; i++)
            {
                // EquipmentData is null when the category is empty, and then no one is greyed out.
                if (this.shopEquipmentWindow.EquipmentData == null || party.characters[i].CanEquip(this.shopEquipmentWindow.EquipmentData))
                {
                    this.characterSelectWindow.EnableItem(i);
                }
                else
                {
                    this.characterSelectWindow.DisableItem(i);
                }
            }
        }

        /// <summary>
        /// Only BuySelection with a highlighted item shows a comparison. All other phases, and an
        /// empty category, fall to default, which clears the slot highlight and the comparison.
        /// </summary>
        void UpdateCharacterStatusWindow()
        {
            switch (this.phase)
            {
                case Phase.BuySelection:
                    // An empty shop category has no item to compare, so it is shown as outside
                    // buy mode.
                    if (shopEquipmentWindow.EquipmentData == null)
                        goto default;
                    // The equipment type's numeric value is used as a slot index. Values below 5
                    // map straight to one slot each, and higher values are treated as the
                    // accessory case, where slots 5 and 6 are involved.
                    int index = (int)shopEquipmentWindow.EquipmentData.type;
                    if (index < 5)
                    {
                        this.equipmentWindow.Index = index;
                        // The availability flag needs a character. With no character it shows
                        // CannotEquip, while the status window still receives the item.
                        this.equipmentWindow.equipAvailability = (CurrentCharacter != null && CurrentCharacter.CanEquip(shopEquipmentWindow.EquipmentData)) ? EquipAvailability.CanEquip : EquipAvailability.CannotEquip;
                        if (CurrentCharacter != null)
                        {
                            this.characterStatusWindow.RefreshData(this.CurrentCharacter, this.shopEquipmentWindow.EquipmentData, -1, CurrentCharacter.equipmentSlots[index]);
                        }
                        else
                        {
                            this.characterStatusWindow.RefreshData(null, this.shopEquipmentWindow.EquipmentData, -1, null);
                        }
                    }
                    else // accessory
                    {
                        int accessoryIndex = 0;

                        if (CurrentCharacter != null)
                        {
                            // Looks for the first free accessory slot of two. If slot 5 is filled
                            // and 6 is empty, accessoryIndex becomes 1 and Index becomes 6. If
                            // both are filled, the loop stops at 2, giving Index 7.
                            while (accessoryIndex < 2 && CurrentCharacter.equipmentSlots[5 + accessoryIndex].equippedObject != null)
                            {
                                accessoryIndex++;
                            }
                        }

                        this.equipmentWindow.Index = 5 + accessoryIndex;
                        // Accessories are always marked CanEquip here, with no CanEquip check as
                        // in the other branch.
                        this.equipmentWindow.equipAvailability = EquipAvailability.CanEquip;
                        if (CurrentCharacter != null)
                        {
                            // Passes accessoryIndex as the third argument, where every other call
                            // passes -1. The old slot given is equipmentSlots[index] using the
                            // type value, not 5 + accessoryIndex.
                            this.characterStatusWindow.RefreshData(this.CurrentCharacter, this.shopEquipmentWindow.EquipmentData, accessoryIndex, CurrentCharacter.equipmentSlots[index]);
                        }
                        else
                        {
                            this.characterStatusWindow.RefreshData(null, this.shopEquipmentWindow.EquipmentData, -1, null);
                        }
                    }
                    break;
                default:
                    this.equipmentWindow.Index = -1;
                    this.equipmentWindow.equipAvailability = EquipAvailability.None;
                    // Shows the current character with no comparison item, which is the same state
                    // Initialize sets up.
                    this.characterStatusWindow.RefreshData(this.CurrentCharacter, null, -1, null);
                    break;
            }
        }

        /// <summary>
        /// Calls Refresh on the scene that opened the shop after this one exits, since purchases
        /// and sales here change the Party they share.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            this.parent.Refresh();
        }
    }
}
