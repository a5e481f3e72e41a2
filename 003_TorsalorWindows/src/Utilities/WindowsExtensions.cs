using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Torsalor.Windows.Properties;

namespace Torsalor.Windows.Utilities {
	/// <summary> Provides extensions on default WPF components </summary>
	public static class WindowsExtensions {

		/// <summary>
		/// Update the mnemonics/acellerators (_) of all buttons and checkboxes of the element that are still unique (i.e. no duplicates).
		/// </summary>
		public static void UpdateMnemonic(this UIElement element, List<char> usedList = null) {
			// Create list if needed
			if(usedList == null) {
				// A list passed in by the caller carries letters across calls, so separate calls
				// never reuse a key.
				usedList = new List<Char>();
			}

			// Get all the buttons and checkboxes
			List<Button> buttons = new List<Button>();
			FindControls(element, buttons);
			List<CheckBox> checkBoxes = new List<CheckBox>();
			FindControls(element, checkBoxes);

			// Try to add the mnemonic (underscore). When it fails, this means the character has been used already
			foreach(var button in buttons) {
				string content = button.Content as string;
				// Only string content gets a mnemonic; other content is skipped.
				if(content != null) {
					// Lower-casing means "S" and "s" count as the same key. Each control gets its
					// first character not yet used, which can be a space or punctuation. If no
					// character is free, the content stays as it is. For example, "Save" then
					// "Send" gives "_Save" and "S_end".
					for(int c = 0; c < content.Length; c++) {
						char letter = Char.ToLower(content[c]);
						if(!usedList.Contains(letter)) {
							usedList.Add(letter);
							button.Content = content.Insert(c, "_");
							break;
						}
					}
				}
			}
			foreach(var checkbox in checkBoxes) {
				string content = checkbox.Content as string;
				if(content != null) {
					for (int c = 0; c < content.Length; c++) {
						char letter = Char.ToLower(content[c]);
						if (!usedList.Contains(letter)) {
							usedList.Add(letter);
							checkbox.Content = content.Insert(c, "_");
							break;
						}
					}
				}
			}
		}

		/// <summary> Finds all the controls on the UIElement and adds them to the found List </summary>
		public static void FindControls<T>(this UIElement uiElement, List<T> found = null) where T : UIElement {
			if(found == null) {
				found = new List<T>();
			}
			// Check for a match; don't stop on a match, since we also want to get buttons within a button
			T elem = uiElement as T;
			if(elem != null) {
				found.Add(elem);
			}

			// Check children
			Panel panel = uiElement as Panel;
			// Only the first matching container kind in this chain is followed. Apart from these,
			// the walk only reaches items and context menus, so parts created by templates are not
			// found.
			if(panel != null) {
				foreach(UIElement child in panel.Children) {
					if(child != null) {
						FindControls(child, found);
					}
				}
			} else {
				UserControl control = uiElement as UserControl;
				if(control != null) {
					UIElement child = control.Content as UIElement;
					if(child != null) {
						FindControls(child, found);
					}
				} else {
					Window window = uiElement as Window;
					if(window != null) {
						UIElement child = window.Content as UIElement;
						if(child != null) {
							FindControls(child, found);
						}
					} else {
						ContentControl cc = uiElement as ContentControl;
						if(cc != null) {
							UIElement child = cc.Content as UIElement;
							if(child != null) {
								FindControls(child, found);
							}
						} else {
							Decorator decorator = uiElement as Decorator;
							if(decorator != null) {
								// A null Child is tolerated, because every cast in the recursive
								// call then gives null.
								FindControls(decorator.Child, found);
							} else {
								Page page = uiElement as Page;
								if (page != null) {
									UIElement child = page.Content as UIElement;
									if (child != null) {
										FindControls(child, found);
									}
								}
							}
						}
					}
				}
			}

			// Items are walked as well as the container chain, but only items that are themselves
			// elements; data items are skipped.
			ItemsControl itemsControl = uiElement as ItemsControl;
			if(itemsControl != null) {
				foreach(var x in itemsControl.Items) {
					UIElement child = x as UIElement;
					if(child != null) {
						FindControls(child, found);
					}
				}
			}

			FrameworkElement frameworkElement = uiElement as FrameworkElement;
			if(frameworkElement != null) {
				// Context menus lie outside the element tree, so their items are searched
				// explicitly.
				ContextMenu menu = frameworkElement.ContextMenu;
				if(menu != null) {
					foreach (var x in menu.Items) {
						UIElement child = x as UIElement;
						if (child != null) {
							FindControls(child, found);
						}
					}
				}
			}
		}

		/// <summary>
		/// Update explicit bindings. This is useful when a binding is not able to find its binding in the normal way, for instance text inside a window header.
		/// </summary>
		public static void UpdateExplicitBindings(this UIElement uiElement) {

			// Update the window titles
			var windows = new List<Window>();
			FindControls(uiElement, windows);
			windows.ForEach((Window l) => { UpdateExplicitBinding(l, Window.TitleProperty); });

			// Update the texts
			var texts = new List<TextBlock>();
			FindControls(uiElement, texts);
			texts.ForEach((TextBlock l) => { UpdateExplicitBinding(l, TextBlock.TextProperty); });

			// Update the contents of content controls
			var contentControls = new List<ContentControl>();
			FindControls(uiElement, contentControls);
			// Windows are also ContentControls, so their Content binding is refreshed here as
			// well.
			contentControls.ForEach((ContentControl l) => { UpdateExplicitBinding(l, ContentControl.ContentProperty); });

			// Update the headers of menu items, etc
			var header = new List<HeaderedItemsControl>();
			FindControls(uiElement, header);
			header.ForEach((HeaderedItemsControl h) => { UpdateExplicitBinding(h, HeaderedItemsControl.HeaderProperty); });

			// Update the headers of expanders, etc
			var header2 = new List<HeaderedContentControl>();
			FindControls(uiElement, header2);
			header2.ForEach((HeaderedContentControl h) => { UpdateExplicitBinding(h, HeaderedContentControl.HeaderProperty); });
		}

		/// <summary> Helper function </summary>
		private static void UpdateExplicitBinding(UIElement element, DependencyProperty property) {
			// Unbound properties give null here and are skipped, as are multi- and priority
			// bindings.
			BindingExpression o = BindingOperations.GetBindingExpression(element, property);
			if (o != null) {
				o.UpdateTarget();
			}
		}

		/// <summary>
		/// Convert the language setting to its user-friendly name in the active language.
		/// For instance TorsalorLanguage.English => "English"
		/// </summary>
		public static string ToLocalizedString(this TorsalorLanguage language) {
			switch(language) {
				case TorsalorLanguage.English:
					return Resources.Setting_English;
				case TorsalorLanguage.Dutch:
					return Resources.Setting_Dutch;
				case TorsalorLanguage.German:
					return Resources.Setting_German;
				case TorsalorLanguage.French:
					return Resources.Setting_French;
				default:
					return Resources.Setting_Automatic;
			}
		}

		/// <summary>
		/// Convert the language setting to its culture info.
		/// For instance TorsalorLanguage.English => CultureInfo("en-GB")
		/// </summary>
		public static CultureInfo ToCulture(this TorsalorLanguage language) {
			switch(language) {
				case TorsalorLanguage.English:
					return new CultureInfo("en-GB");
				case TorsalorLanguage.Dutch:
					return new CultureInfo("nl-NL");
				case TorsalorLanguage.German:
					return new CultureInfo("de-DE");
				case TorsalorLanguage.French:
					return new CultureInfo("fr-FR");
				default:
					// The automatic setting, and any value not listed, gives null, so callers must
					// handle null.
					return null;
			}
		}

		/// <summary>
		/// If the name exists in english, return the same English name translated in the current language.
		/// For instance "United States" => its display name in the current language
		/// </summary>
		public static string CountryNameToLocalizedName(this string name) {
			foreach(var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures)) {
				RegionInfo region = new RegionInfo(culture.Name);
				// The match is exact and case-sensitive; the first match wins. Names with no match
				// are returned unchanged.
				if(region.EnglishName.Equals(name, StringComparison.InvariantCulture)) {
					return region.DisplayName;
				}
			}
			return name;
		}
	}
}
