// Stand-in for InteractiveTerminalAPI, a mod that can't be had here: a small working replacement.
// A typed sentence equal to a registered command opens that application on the terminal; its
// screen is written as text to the terminal, the cursor moves up and down its menu, and ENTER runs
// the selected row's action.
using System;
using System.Collections.Generic;
using System.Linq;
using InteractiveTerminalAPI.UI.Application;
using InteractiveTerminalAPI.UI.Cursor;
using InteractiveTerminalAPI.UI.Screen;

namespace InteractiveTerminalAPI.UI
{
    public static class InteractiveTerminalManager
    {
        private static readonly List<(string Command, bool CaseSensitive, Type Application)> applications =
            new List<(string, bool, Type)>();

        /// <summary>
        /// The application open on the terminal, or null when the game has the terminal.
        /// </summary>
        public static BaseInteractiveApplication CurrentApplication { get; internal set; }

        public static void RegisterApplication<T>(string command, bool caseSensitive)
            where T : BaseInteractiveApplication, new()
        {
            applications.Add((command, caseSensitive, typeof(T)));
        }

        /// <summary>
        /// Opens a new instance of the application registered under the sentence. Returns false,
        /// leaving the sentence to the game, when no command matches.
        /// </summary>
        public static bool ParseSentence(Terminal terminal, string sentence)
        {
            CurrentApplication = null;
            sentence = sentence.Trim();

            foreach (var registered in applications)
            {
                StringComparison comparison =
                    registered.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

                if (string.Equals(sentence, registered.Command, comparison))
                {
                    var application = (BaseInteractiveApplication)Activator.CreateInstance(registered.Application);
                    application.terminal = terminal;
                    CurrentApplication = application;
                    application.Initialization();
                    application.Show();
                    return true;
                }
            }

            return false;
        }
    }

    public interface ITextElement
    {
        string GetText();
    }

    public class TextElement : ITextElement
    {
        private string text;

        public static TextElement Create(string text)
        {
            return new TextElement { text = text };
        }

        public string GetText()
        {
            return text;
        }
    }
}

namespace InteractiveTerminalAPI.UI.Application
{
    public abstract class BaseInteractiveApplication
    {
        public Terminal terminal;

        public abstract void Initialization();

        /// <summary>
        /// Moves the cursor by step rows, -1 for up and 1 for down, staying within the menu.
        /// </summary>
        public abstract void MoveCursor(int step);

        /// <summary>
        /// ENTER: runs the selected row's action.
        /// </summary>
        public abstract void Submit();

        /// <summary>
        /// Writes the screen to the terminal, or closes the application when it has no screen.
        /// </summary>
        internal abstract void Show();
    }

    public abstract class InteractiveTerminalApplication<T> : BaseInteractiveApplication where T : CursorElement
    {
        public BoxedScreen currentScreen;
        public CursorMenu<T> currentCursorMenu;

        public override void MoveCursor(int step)
        {
            if (currentCursorMenu != null)
            {
                currentCursorMenu.cursorIndex =
                    Math.Max(0, Math.Min(currentCursorMenu.elements.Length - 1, currentCursorMenu.cursorIndex + step));
            }

            Show();
        }

        public override void Submit()
        {
            currentCursorMenu?.elements[currentCursorMenu.cursorIndex].Action();
            Show();
        }

        internal override void Show()
        {
            if (currentScreen == null)
            {
                // What the action loaded stays on the terminal.
                InteractiveTerminalManager.CurrentApplication = null;
                return;
            }

            terminal.screenText.text = currentScreen.GetText();
        }
    }
}

namespace InteractiveTerminalAPI.UI.Cursor
{
    public class CursorElement
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Action Action { get; set; }
    }

    /// <summary>
    /// The rows of the menu, the one under the cursor marked with the cursor character.
    /// </summary>
    public class CursorMenu<T> : ITextElement where T : CursorElement
    {
        public int cursorIndex;
        public char cursorCharacter;
        public T[] elements;

        public static CursorMenu<T> Create(int startingCursorIndex, char cursorCharacter, T[] elements)
        {
            return new CursorMenu<T>
            {
                cursorIndex = startingCursorIndex,
                cursorCharacter = cursorCharacter,
                elements = elements
            };
        }

        public string GetText()
        {
            return string.Join("\n", elements.Select((element, i) => (i == cursorIndex ? cursorCharacter : ' ') + " " + element.Name));
        }
    }
}

namespace InteractiveTerminalAPI.UI.Screen
{
    public class BoxedScreen
    {
        private string title;
        private ITextElement[] elements;

        public static BoxedScreen Create(string title, ITextElement[] elements)
        {
            return new BoxedScreen { title = title, elements = elements };
        }

        /// <summary>
        /// The title, then each element on its own line.
        /// </summary>
        public string GetText()
        {
            return title + "\n" + string.Join("\n", elements.Select(element => element.GetText()));
        }
    }
}
