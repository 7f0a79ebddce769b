// The menus every scene's MenuManager holds: confirmation and notification.
using UnityEngine;

public static class Menus
{
    public static void Shared(MenuManager mm, Transform canvas)
    {
        var confirm = mm.confirmationMenu = Ui.Menu<ConfirmationMenu>(canvas, "ConfirmationMenu", null);
        confirm.message = Ui.Label(confirm.transform, "Message", "");
        // Each answer button sets the confirm value and then gets PopMenu as a second persistent
        // listener, so one press records the choice and closes the menu.
        var yes = Ui.Button(confirm.transform, "Yes", "Yes", confirm, "SetConfirmValue", true);
        yes.onClick.AddPersistentListener(confirm, "PopMenu");
        var no = Ui.Button(confirm.transform, "No", "No", confirm, "SetConfirmValue", false);
        no.onClick.AddPersistentListener(confirm, "PopMenu");
        // "No" is selected first, so the menu opens with the cursor on No.
        confirm.firstSelected = no.gameObject;

        var note = mm.notificationMenu = Ui.Menu<NotificationMenu>(canvas, "NotificationMenu", null);
        note.message = Ui.Label(note.transform, "Message", "");
        // The notification menu has a single OK button, which closes it.
        note.firstSelected = Ui.Button(note.transform, "OK", "OK", note, "PopMenu").gameObject;
    }
}
