/*
 * Builds a horizontal menu inside a grid taken from the control template: each top-level item
 * becomes a button in its own column of row 0, and each of its sub-items becomes a button in row 1
 * of that column, shifted sideways so the row is centred under its parent. Setting
 * MenuBarMenuItems, or any change to that collection when it raises CollectionChanged, goes
 * through CreateMenu. CreateMenu moves the change handler to the current collection and rebuilds
 * everything with Draw. Draw needs the grid from the template, so OnApplyTemplate, which is forced
 * at Loaded, draws again once the grid is found. OpenMenu and CloseMenu animate the grid width
 * between 0 and 100 per column, and CloseSubMenus hides row-1 buttons outside a given column.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JaldeRix
{
    public class MenuControl : Control
    {
        #region Fields

        /// <summary>
        /// Name of the grid part looked up in the template, also given to the storyboards as their
        /// target name.
        /// </summary>
        private const string _MenuGrid = "MenuGrid";

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Every new value reaches CreateMenu through MenuBarMenuItemsChanged.
        /// </summary>
        public static readonly DependencyProperty MenuBarMenuItemsProperty = DependencyProperty.Register("MenuBarMenuItems", typeof(IList<MenuBarMenuItem>), typeof(MenuControl),
                                                                                                   new PropertyMetadata(new PropertyChangedCallback(MenuBarMenuItemsChanged)));

        #endregion

        #region Properties

        /// <summary>
        /// Null until OnApplyTemplate finds the grid part. Draw does nothing while it is null, and
        /// OpenMenu, CloseMenu and CloseSubMenus dereference it, so they need the template applied
        /// first.
        /// </summary>
        private Grid MenuGrid { get; set; }

        /// <summary>
        /// Set to CLOSED by each Draw and CloseMenu and to OPEN by OpenMenu; nothing in this class
        /// reads it.
        /// </summary>
        public MenuState MenuState { get; set; }

        #endregion

        #region constructor

        public MenuControl()
        {
            // Forces the template onto the control when it loads, so MenuGrid is found and the
            // menu is drawn.
            this.Loaded += (o, e) => this.ApplyTemplate();
        }

        static MenuControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuControl), new FrameworkPropertyMetadata(typeof(MenuControl)));
        }

        #endregion

        #region Public functions

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The items may be set before the template exists. In that case Draw returns early,
            // so the menu is drawn here once the grid is found.
            MenuGrid = (Grid)this.Template.FindName(_MenuGrid, this);
            Draw();
        }

        #endregion

        #region Dependency property broker

        public IList<MenuBarMenuItem> MenuBarMenuItems
        {
            get { return (IList<MenuBarMenuItem>)GetValue(MenuBarMenuItemsProperty); }
            set { SetValue(MenuBarMenuItemsProperty, value); }
        }

        private static void MenuBarMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MenuControl).CreateMenu((IList<MenuBarMenuItem>)e.NewValue);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Runs for every new property value and every collection change. The handler comes off the
        /// previously hooked collection before it goes onto the current one, so a collection holds
        /// one handler and a replaced collection stops causing redraws.
        /// </summary>
        private void CreateMenu(IList<MenuBarMenuItem> menuItems)
        {
            RemoveCollectionChangedHandler();
            this.MenuBarMenuItems = menuItems;
            AddCollectionChangedHandler();
            Draw();
        }

        /// <summary>
        /// Rebuilds the grid from scratch each time: old buttons and columns go, and the width is
        /// reset to 0 so a rebuilt menu starts collapsed.
        /// </summary>
        private void Draw()
        {
            if (MenuGrid == null)
                return;
            MenuState = MenuState.CLOSED;
            MenuGrid.Children.Clear();
            MenuGrid.ColumnDefinitions.Clear();
            MenuGrid.Width = 0;
            MenuGrid.Height = 200;
            MenuGrid.HorizontalAlignment = HorizontalAlignment.Left;
            // A null MenuBarMenuItems leaves the menu empty.
            if (MenuBarMenuItems == null)
                return;
            foreach (MenuBarMenuItem item in MenuBarMenuItems)
            {
                MenuGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            // The column count equals the item count, so i indexes MenuBarMenuItems directly.
            for (int i = 0; i < MenuGrid.ColumnDefinitions.Count; i++)
            {
                MenuBarMenuButton btn = new MenuBarMenuButton(MenuBarMenuItems[i].Title, MenuBarMenuItems[i].CanClick);
                btn.Margin = new Thickness(5);
                btn.DataContext = MenuBarMenuItems[i];
                MenuGrid.Children.Add(btn);
                Grid.SetColumn(btn, i);
                // A click on a top button hides the sub-buttons of other columns, then runs the
                // item's action; when Clicked returns true the whole menu collapses.
                btn.MenuBarButtonClickedEvent += new MenuBarMenuButton.MenuBarButtonClicked(() => 
                {
                    CloseSubMenus(Grid.GetColumn(btn));
                    if ((btn.DataContext as MenuBarMenuItem).Clicked())
                    {
                        CloseMenu();
                    }
                });
                // Entering any top button hides every sub-button, while leaving one keeps only its
                // own column's sub-row.
                btn.MenuBarMouseEnterEvent += new MenuBarMenuButton.MenuBarMouseEnter(() =>
                {
                    CloseSubMenus(null);
                });
                btn.MenuBarMouseLeaveEvent += new MenuBarMenuButton.MenuBarMouseLeave(() =>
                {
                    CloseSubMenus(Grid.GetColumn(btn));
                });
                if (MenuBarMenuItems[i].SubItems.Count > 0)
                {
                    bool odd = false;
                    if (MenuBarMenuItems[i].SubItems.Count % 2 == 0)
                    {
                        odd = true;
                    }
                    // Sub-buttons start centred on the parent and step 100 to the right each. With
                    // four sub-items, odd is true, start is -50, n is 1 and start becomes -150,
                    // giving -150, -50, 50, 150. With three, start is 0, n is 1 and start becomes
                    // -100, giving -100, 0, 100. With one, n is 0 and the offset is 0.
                    int transform = odd ? -50 : 0;
                    int n = (int)Math.Ceiling(MenuBarMenuItems[i].SubItems.Count / 2.0) - 1;
                    transform = n > 0 ? (transform - 100 * n) : transform;
                    foreach (MenuBarMenuItem item in MenuBarMenuItems[i].SubItems)
                    {
                        MenuBarMenuButton subBtn = new MenuBarMenuButton(item.Title, item.CanClick);
                        subBtn.Margin = new Thickness(5);
                        subBtn.DataContext = item;
                        TranslateTransform xf = new TranslateTransform();
                        xf.X = transform;
                        transform += 100;
                        subBtn.RenderTransform = xf;
                        MenuGrid.Children.Add(subBtn);
                        Grid.SetColumn(subBtn, i);
                        Grid.SetRow(subBtn, 1);
                        // Each sub-button also hooks the parent's click, so clicking the parent
                        // shows its whole row.
                        btn.MenuBarButtonClickedEvent += new MenuBarMenuButton.MenuBarButtonClicked(() =>
                        {
                            subBtn.MakeVisible();
                        });
                        subBtn.MenuBarButtonClickedEvent += new MenuBarMenuButton.MenuBarButtonClicked(() =>
                        {
                            if ((subBtn.DataContext as MenuBarMenuItem).Clicked())
                            {
                                CloseMenu();
                            }
                        });
                        // Leaving a sub-button hides the sub-rows of other columns but keeps the
                        // row of its own parent.
                        subBtn.MenuBarMouseLeaveEvent += new MenuBarMenuButton.MenuBarMouseLeave(() =>
                        {
                            CloseSubMenus(Grid.GetColumn(btn));
                        });
                    }
                    // Sub-buttons start hidden until their parent is clicked.
                    CloseSubMenus(null);
                }

            }
        }

        /// <summary>
        /// Animates from the current width, so a half-finished close carries on from where it is.
        /// For example, three columns open to 300 over 700 ms.
        /// </summary>
        public void OpenMenu()
        {
            Storyboard menuStoryboard = new Storyboard();
            DoubleAnimation widthAnimation = new DoubleAnimation();
            widthAnimation.From = MenuGrid.Width;
            widthAnimation.To = MenuGrid.ColumnDefinitions.Count * 100;
            widthAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(700));
            Storyboard.SetTargetName(widthAnimation, _MenuGrid);
            Storyboard.SetTarget(widthAnimation, MenuGrid);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(Grid.WidthProperty));
            menuStoryboard.Children.Add(widthAnimation);
            menuStoryboard.Begin();
            MenuState = MenuState.OPEN;
        }

        /// <summary>
        /// Sub-buttons are hidden at once, while the width shrinks to 0 over 700 ms.
        /// </summary>
        public void CloseMenu()
        {
            Storyboard menuStoryboard = new Storyboard();
            DoubleAnimation widthAnimation = new DoubleAnimation();
            widthAnimation.From = MenuGrid.Width;
            widthAnimation.To = 0;
            widthAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(700));
            Storyboard.SetTargetName(widthAnimation, _MenuGrid);
            Storyboard.SetTarget(widthAnimation, MenuGrid);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(Grid.WidthProperty));
            CloseSubMenus(null);
            menuStoryboard.Children.Add(widthAnimation);
            menuStoryboard.Begin();
            MenuState = MenuState.CLOSED;
        }

        /// <summary>
        /// Hides the row-1 buttons whose column differs from column; a null column hides all of
        /// them. Casting each child to MenuBarMenuButton holds because Draw adds only those.
        /// </summary>
        private void CloseSubMenus(int? column)
        {
            foreach (MenuBarMenuButton btn in MenuGrid.Children)
            {
                if (Grid.GetRow(btn) == 1)
                {
                    if (Grid.GetColumn(btn) != column || !column.HasValue)
                    {
                        btn.Hide();
                    }
                }
            }
        }

        #endregion

        #region collection changed handling

        // The collection the handlers were attached to, so they come off it even after the property changed.
        private IList<MenuBarMenuItem> Hooked;

        /// <summary>
        /// Records the collection being hooked, so a later removal targets it whatever the property
        /// holds by then. A list without INotifyCollectionChanged is recorded but gets no handler,
        /// so it only redraws when a new property value is set.
        /// </summary>
        private void AddCollectionChangedHandler()
        {
            Hooked = this.MenuBarMenuItems;
            if (this.MenuBarMenuItems is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (this.MenuBarMenuItems as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(MenuControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Using -= with a new delegate for the same method and instance removes the earlier one,
        /// because delegates compare equal by target and method.
        /// </summary>
        private void RemoveCollectionChangedHandler()
        {
            if (Hooked is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (Hooked as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(MenuControl_CollectionChanged);
            }
        }

        /// <summary>
        /// Any change, of whatever kind, rebuilds the whole menu from the sending collection.
        /// </summary>
        private void MenuControl_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.CreateMenu(sender as IList<MenuBarMenuItem>);
        } 

        #endregion
    }
}
