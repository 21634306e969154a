/*
 * Edits one task inline. The constructor copies the task's fields into the form, and Save writes
 * them back onto the same TaskItem instance, stores it with Repo.SaveTask and calls onDone, which
 * Cancel also calls without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SalesGUARD.Services;
using SalesGUARD.Models;

namespace SalesGUARD.Views;

/// <summary>Ajout / modification d'une tâche (inline, pas de fenêtre secondaire).</summary>
public partial class TaskEditView : UserControl
{
    /// <summary>
    /// The task is edited in place, so after Save the caller's object holds the new values.
    /// </summary>
    readonly TaskItem _task; readonly Action _onDone;

    public TaskEditView(MainWindow main, TaskItem task, Action onDone)
    {
        InitializeComponent();
        _task = task; _onDone = onDone;
        TxtTitle.Text = task.Id == 0 ? Loc.T("CB.NewTask") : Loc.T("CB.EditTask");
        // A first entry with Id 0 means no client, and a null ClientId is mapped to 0 so that this
        // entry is selected.
        var all = new List<Client> { new() { Id = 0, Name = "— Aucun —" } };
        all.AddRange(Repo.Clients("", "", "", ""));
        FClient.ItemsSource = all; FClient.SelectedValue = task.ClientId ?? 0;
        FPriority.ItemsSource = Priorities.All;
        FTitle.Text = task.Title; FDue.SelectedDate = task.DueDate; FPriority.SelectedItem = task.Priority;
        FDone.IsChecked = task.Done; FInfo.Text = task.Info;
    }

    void Save_Click(object sender, RoutedEventArgs e)
    {
        // A blank title stops the save with an error toast and leaves the task untouched.
        if (string.IsNullOrWhiteSpace(FTitle.Text)) { MainWindow.Toast("CrmGUARD", Loc.T("CB.TitleRequired"), MainWindow.NotifyKind.Error); return; }
        _task.Title = FTitle.Text.Trim();
        // A selected value of 0 maps back to a null ClientId, reversing the mapping done on load.
        var cid = FClient.SelectedValue is int i && i != 0 ? i : (int?)null;
        _task.ClientId = cid;
        _task.DueDate = FDue.SelectedDate;
        // With no priority selected, "Normale" is stored.
        _task.Priority = FPriority.SelectedItem as string ?? "Normale";
        _task.Done = FDone.IsChecked == true;
        _task.Info = FInfo.Text.Trim();
        Repo.SaveTask(_task);
        _onDone();
    }

    void Cancel_Click(object sender, RoutedEventArgs e) => _onDone();
}
