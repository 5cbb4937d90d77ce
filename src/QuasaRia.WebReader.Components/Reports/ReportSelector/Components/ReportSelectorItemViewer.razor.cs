/*
 * Lays out a set of report selector entries in one flex container, rendering a ReportItem for each
 * report and a FolderItem for each folder, both given the shared view model. The container's CSS
 * class, CardView or ListView, comes from the view model's display mode. It selects either
 * wrapping rows of cards or a single column of rows. An empty set shows a "No results found."
 * message instead. The embedded stylesheet also holds the rules for classes emitted by ReportItem,
 * such as card-item, list-item, report-summary and favourite-icon.favourited.
 */
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components
{
    public class ReportSelectorItemViewer : QuasaRiaServicesComponentBase
    {
        /// <summary>
        /// Passed on unchanged to every child component.
        /// </summary>
        [Parameter, EditorRequired]
        public ReportSelectorViewModel ViewModel { get; set; }

        /// <summary>
        /// Children of a folder or search results, as chosen by the parent; each entry must be a
        /// Report or a Folder.
        /// </summary>
        [Parameter, EditorRequired]
        public IEnumerable<ReportSelectorItemViewModel> ItemsToShow { get; set; }

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ReportSelectorItemView");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "TreeView " + GetCssClassForView());
            // ItemsToShow is enumerated twice per render, once by Any and again by the loop.
            if (ItemsToShow.Any())
            {
                foreach (var item in ItemsToShow)
                {
                    if (item.ItemType == ReportSelectorItemType.Report)
                    {
                        // Every loop pass reuses sequence number 4 (and 7 for folders), which is
                        // how loops emit frames. Without keys, children are matched to entries by
                        // position across renders, so a reordered list updates existing components
                        // with new Item values.
                        builder.OpenComponent<ReportItem>(4);
                        builder.AddComponentParameter(5, "ViewModel", ViewModel);
                        builder.AddComponentParameter(6, "Item", item);
                        builder.CloseComponent();
                    }
                    else if (item.ItemType == ReportSelectorItemType.Folder)
                    {
                        builder.OpenComponent<FolderItem>(7);
                        builder.AddComponentParameter(8, "ViewModel", ViewModel);
                        builder.AddComponentParameter(9, "Item", item);
                        builder.CloseComponent();
                    }
                    else
                    {
                        // Any item type other than Report or Folder throws while rendering, which
                        // aborts this render.
                        throw new NotImplementedException("ItemType");
                    }
                }
            }
            else
            {
                // Shown both for an empty folder and for a search with no matches, since the
                // parent passes either list here.
                builder.AddMarkupContent(10, "<em>No results found.</em>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(11, "\n\n\n\n");
            // These rules fix the card size: 200px wide, with a 100px header above a 16px margin
            // and a 100px text area that hides overflow. List rows stretch to the full width and
            // stack with 5px gaps, while cards wrap with 15px gaps.
            builder.AddMarkupContent(12, """
                <style>
                    div.TreeView {
                        display: flex;
                        align-items: start;
                    }

                        div.TreeView.CardView {
                            flex-direction: row;
                            flex-wrap: wrap;
                            gap: 15px;
                            padding: 1px;
                        }

                        div.TreeView.ListView {
                            flex-direction: column;
                            flex-wrap: nowrap;
                            gap: 5px;
                            padding: 1px;
                        }


                    .card-icon {
                        color: var(--fc-folder-yellow);
                    }



                    div.card-item {
                        width: 200px;
                        text-align: center;
                        border: 1px solid #d9d9d9;
                        background-color: var(--fc-card);
                        color: var(--fc-on-card);
                        border-radius: var(--fc-border-radius);
                    }

                        div.card-item:hover {
                            border-color: #b3b3b3;
                            box-shadow: 0 0.125rem 0.25rem rgba(0, 0, 0, 0.075);
                        }

                    div.item-card-text {
                        /* Leave space for long filenames */
                        height: 100px;
                    }

                        div.item-card-text.folder {
                            display: flex;
                            align-items: center;
                            justify-content: center;
                            font-weight: bold;
                        }

                        div.item-card-text.report {
                            padding: 12px;
                        }

                    div.item-card-text-wrapper {
                        height: 100%;
                        display: flex;
                        flex-direction: column;
                        overflow: hidden;
                        text-overflow: ellipsis;
                    }

                    .report-name {
                        font-weight: bold;
                    }

                    .report-summary {
                        color: var(--fc-body-color-light);
                    }

                    .item-card-header {
                        height: 100px;
                        margin-bottom: 16px;
                    }


                    .list-icon {
                        vertical-align: middle;
                        color: var(--fc-folder-yellow);
                    }

                    div.list-item {
                        display: flex;
                        align-items: center;
                        background-color: var(--fc-card);
                        color: var(--fc-on-card);
                        border-radius: var(--fc-border-radius);
                        width: 100%;
                        border: 1px solid #d9d9d9;
                    }

                        div.list-item:hover {
                            border-color: #b3b3b3;
                            box-shadow: 0 0.125rem 0.25rem rgba(0, 0, 0, 0.075);
                        }

                    span.grow-fill {
                        flex-grow: 1;
                    }

                    div.push-right {
                        margin-left: auto;
                        margin-right: 0;
                    }

                    div.push-center {
                        margin-left: auto;
                        margin-right: auto;
                    }

                    .favourite-missing-spacer {
                        height: 27px;
                    }

                    .favourite-icon.favourited {
                        color: var(--fc-folder-yellow);
                    }

                    .overflow-hidden {
                        overflow: hidden;
                        text-overflow: ellipsis;
                        white-space: nowrap;
                    }

                    hr.no-margin {
                        margin-top: 0px;
                        margin-bottom: 0px;
                    }
                </style>
                """);
        }
        #endregion

        #region UI Helper Methods
        /// <summary>
        /// The returned names match the div.TreeView.CardView and div.TreeView.ListView selectors
        /// in the stylesheet; an unknown mode throws during render.
        /// </summary>
        private string GetCssClassForView()
        {
            return ViewModel.ItemDisplayMode switch
            {
                ReportSelectorItemDisplayMode.CardView => "CardView",
                ReportSelectorItemDisplayMode.ListView => "ListView",
                _ => throw new NotImplementedException(ViewModel.ItemDisplayMode.ToString())
            };
        }
        #endregion
    }
}
