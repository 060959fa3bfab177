using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Provides methods for manipulating css classes on html elements.
    /// </summary>
    [ComVisible(true)]
    public static class CssTools
    {
        /// <summary>
        /// Regex for multiple whitespace.
        /// </summary>
        private static readonly Regex MultiWhitespace = new Regex("\\s{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Regex for one class name in a declaration.
        /// </summary>
        private static readonly Regex ClassName = new Regex("\\S+", RegexOptions.Compiled);

        /// <summary>
        /// Adds a list of css classes to any existing class declarations.
        /// </summary>
        /// <param name="classNames">The class names to add.</param>
        /// <param name="existingClassValue">The existing class values.</param>
        /// <returns>The new css class name declaration with the specified class names added.</returns>
        public static string AddCssClasses(IEnumerable<string> classNames, string existingClassValue = "")
        {
            // Null entries and empty names in the list are skipped, and existing classes are kept.
            if (classNames == null)
            {
                return existingClassValue;
            }

            var returnValue = existingClassValue;

            foreach (var className in classNames)
            {
                if (!string.IsNullOrEmpty(className))
                {
                    returnValue = AddCssClass(className, returnValue);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Adds a css class to any existing class declarations.
        /// </summary>
        /// <param name="className">The class name to add.</param>
        /// <param name="existingClassValue">The existing class values.</param>
        /// <returns>The new css class name declaration with the specified class name added.</returns>
        public static string AddCssClass(string className, string existingClassValue = "")
        {
            if (string.IsNullOrEmpty(className))
            {
                return NormaliseCssClassWhitespace(existingClassValue);
            }

            if (string.IsNullOrEmpty(existingClassValue))
            {
                return NormaliseCssClassWhitespace(className);
            }

            // Only a whole class name counts as present, so adding "btn" to "btn-primary" adds it.
            // For example, "a  b" plus "c" gives "a b c".
            return !existingClassValue.Split().Contains(className) ? NormaliseCssClassWhitespace(existingClassValue + " " + className) : NormaliseCssClassWhitespace(existingClassValue);
        }

        /// <summary>
        /// Removes a css class to any existing class declarations.
        /// </summary>
        /// <param name="className">The class name to remove.</param>
        /// <param name="existingClassValue">The existing class values.</param>
        /// <returns>The new css class name declaration with the specified class name removed.</returns>
        public static string RemoveCssClass(string className, string existingClassValue)
        {
            if (string.IsNullOrEmpty(className) || string.IsNullOrEmpty(existingClassValue))
            {
                // A null existingClassValue comes back as an empty string.
                return NormaliseCssClassWhitespace(existingClassValue);
            }

            // Only whole class names are removed, so "btn-primary" keeps its name. Any gap left
            // behind is collapsed by the whitespace normalisation.
            return NormaliseCssClassWhitespace(ClassName.Replace(existingClassValue, m => m.Value == className ? string.Empty : m.Value));
        }

        /// <summary>
        /// Removes a collection of css classes from any existing class declarations.
        /// </summary>
        /// <param name="classNames">The class names to remove.</param>
        /// <param name="existingClassValue">The existing class values.</param>
        /// <returns>The new css class name declaration with the specified class names removed.</returns>
        public static string RemoveCssClasses(IEnumerable<string> classNames, string existingClassValue)
        {
            // Any() and the foreach each enumerate classNames, so a lazy sequence runs twice.
            if (classNames == null || !classNames.Any() || string.IsNullOrEmpty(existingClassValue))
            {
                return NormaliseCssClassWhitespace(existingClassValue);
            }

            var returnValue = existingClassValue;

            foreach (var className in classNames)
            {
                returnValue = RemoveCssClass(className, returnValue);
            }

            return NormaliseCssClassWhitespace(returnValue);
        }

        /// <summary>
        /// Replaces any instance of one css class with another.
        /// </summary>
        /// <param name="oldClassName">The class name to replace.</param>
        /// <param name="newClassName">The replacement class name.</param>
        /// <param name="existingClassValue">The existing class values.</param>
        /// <param name="ensureNewClassIncluded">Whether to be strict and remove the old class and add the new class if it's missing.</param>
        /// <returns>The new css class name declaration with the specified class removed and other added.</returns>
        public static string ReplaceCssClass(string oldClassName, string newClassName, string existingClassValue, bool ensureNewClassIncluded = false)
        {
            // An empty oldClassName matches no class.
            if (string.IsNullOrEmpty(newClassName) || string.IsNullOrEmpty(existingClassValue))
            {
                return NormaliseCssClassWhitespace(existingClassValue);
            }

            // Without ensureNewClassIncluded only whole existing classes are swapped, and nothing
            // is added when the old class is absent. With it, the old class is removed and the new
            // one appended unless it is already there.
            return !ensureNewClassIncluded ? NormaliseCssClassWhitespace(ClassName.Replace(existingClassValue, m => m.Value == oldClassName ? newClassName : m.Value)) : AddCssClass(newClassName, RemoveCssClass(oldClassName, existingClassValue));
        }

        /// <summary>
        /// Normalises the whitespace in a css class declaration.
        /// </summary>
        /// <param name="cssClass">The css class declaration.</param>
        /// <returns>A normalised css class declaration.</returns>
        public static string NormaliseCssClassWhitespace(string cssClass)
        {
            if (string.IsNullOrEmpty(cssClass))
            {
                return string.Empty;
            }

            // Runs of two or more whitespace characters become one space, but a single tab or
            // newline is kept. For example, " a\t\tb " gives "a b".
            return MultiWhitespace.Replace(cssClass, " ").Trim();
        }
    }
}
