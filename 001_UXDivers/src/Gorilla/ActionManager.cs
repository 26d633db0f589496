/*
 * The player's menu: named options grouped by the category of whoever added them. Adding an
 * option with the name of one already in its category replaces it, so a repeated initialization
 * does not list it twice. The app connector shows MenuOptions and runs the one picked.
 */
using System;
using System.Collections.Generic;

namespace UXDivers.Gorilla
{
    public static class ActionManager
    {
        static readonly List<MenuOption> _menuOptions = new List<MenuOption>();

        public static MenuOption[] MenuOptions
        {
            get
            {
                lock (_menuOptions)
                {
                    return _menuOptions.ToArray();
                }
            }
        }

        public static void AddMenuOption(Guid category, string name, Action<object> action)
        {
            lock (_menuOptions)
            {
                _menuOptions.RemoveAll(o => o.Category == category && o.Name == name);
                _menuOptions.Add(new MenuOption(category, name, action));
            }
        }
    }

    public class MenuOption
    {
        public MenuOption(Guid category, string name, Action<object> action)
        {
            Category = category;
            Name = name;
            Action = action;
        }

        public Guid Category { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Runs the option; the argument is whatever the menu passes (may be null).
        /// </summary>
        public Action<object> Action { get; private set; }
    }
}
