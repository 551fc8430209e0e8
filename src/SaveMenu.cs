using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace InfiniteDoodle
{
    //保存メニューは他の一部のメニューと異なり、ゲーム描画に影響を及ぼさないのでSpriteBatchは必要ない
    //Save the menu unlike some other menus, because it does not affect the game drawing not SpriteBatch is not necessary
    internal class SaveMenu : ISubMenu
    {
        private Doodle doodle;

        private IAsyncResult saveresult = null;
        private IAsyncResult messageresult = null;
        private IAsyncResult overwriteresult = null;

        private string filename;
        private string messagestring;

        public SaveMenu(Doodle doodle)
        {
            this.doodle = doodle;

            //まだ保存デバイスが選ばれていなければ、選ぶように促される
            //Still saved if you do not select devices, urged to choose
            SignInManager.SelectDevice();
        }

        public bool Update()
        {
            if (messageresult != null)
            {
                if (messageresult.IsCompleted)
                {
                    //表示されたメッセージを見て「OK」を押すと、メニューを抜ける
                    //Looking at the displayed message When you press the "OK" key, the menu exits
                    SignInManager.CloseGuide();
                    return false;
                }
            }
            else if (messagestring != null)
            {
                //メッセージをポップアップ表示する
                //Show the message pop-up
                if (SignInManager.OpenGuide())
                {
                    string[] buttons = new string[] { TextMan.GetText("OK") };
                    messageresult = Guide.BeginShowMessageBox(SignInManager.player.Value,
                        TextMan.GetText("INFINITE_DOODLE"), messagestring, buttons,
                        0, MessageBoxIcon.None, null, null);
                }
            }
            else if (overwriteresult != null)
            {
                if (overwriteresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    int? selected = Guide.EndShowMessageBox(overwriteresult);
                    if (selected.HasValue && selected.Value == 0)
                    {
                        //Yesが選ばれたので、上書き保存する
                        //Yes has been selected, and then overwrite the
                        TrySave(doodle);
                    }
                    else
                    {
                        //Noが選ばれたので、保存メニューを解除する
                        //No has been selected, so close the save menu
                        return false;
                    }
                }
            }
            else if (filename != null)
            {
                if (SignInManager.CanGuideOpen)
                {
                    StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");
                    if (container == null)
                    {
                        messagestring = TextMan.GetText("CANNOT_ACCESS_MU");
                    }
                    else if (container.FileExists(filename))
                    {
                        container.Dispose();

                        //同じファイル名が既に使われていないか確認する
                        //Make sure that the same file name is not already used
                        if (SignInManager.OpenGuide())
                        {
                            string[] buttons = new string[] { TextMan.GetText("YES"), TextMan.GetText("NO") };
                            string msg = "\"" + filename + "\" " + TextMan.GetText("ALREADY_EXISTS");
                            overwriteresult = Guide.BeginShowMessageBox(SignInManager.player.Value,
                                TextMan.GetText("INFINITE_DOODLE"), msg, buttons,
                                1, MessageBoxIcon.None, null, null);
                        }
                    }
                    else
                    {
                        container.Dispose();
                        TrySave(doodle);
                    }
                }
            }
            else if (saveresult != null)
            {
                if (saveresult.IsCompleted)
                {
                    SignInManager.CloseGuide();
                    filename = Guide.EndShowKeyboardInput(saveresult);
                    if (filename != null)
                    {
                        filename = TextMan.RemoveUnsupportedChars(Global.gamefont, filename);
                    }
                    if (filename == null || filename.Length == 0)
                    {
                        //キャンセルした場合は保存メニューを解除する
                        //If you cancel the Clear the save menu
                        return false;
                    }
                    if (filename.ToLower() == "system".ToLower())
                    {
                        //滅多にないと思うけど、systemをファイル名にしたくない
                        //I doubt hardly ever, I do not want to be the system to file name
                        messagestring = TextMan.GetText("UNABLE_TO_SAVE");
                    }
                    saveresult = null;
                }
            }
            else
            {
                //描き込みデータを保存する
                //Save the drawing data
                if (!SignInManager.usedevice || !SignInManager.device.IsConnected)
                {
                    return false;
                }
                if (SignInManager.OpenGuide())
                {
                    string title = TextMan.GetText("SAVE_DOODLE");
                    string description = TextMan.GetText("ENTER_FILENAME");
                    saveresult = Guide.BeginShowKeyboardInput(SignInManager.player.Value, title, description, doodle.Name, null, null);
                }
            }
            return true;
        }

        private void TrySave(Doodle doodle)
        {
            //ファイル名を保存する
            //Save the file name
            doodle.Name = filename;

            if (Save(doodle, filename))
            {
                messagestring = TextMan.GetText("DOODLE_SAVED");
            }
            else
            {
                messagestring = TextMan.GetText("UNABLE_TO_SAVE");
            }
        }

        private bool Save(Doodle doodle, string filename)
        {
            bool success = true;

            //描き込みデータをストレージに保存する
            //Save the storage and burn in the data
            StorageContainer container = SignInManager.OpenContainer("InfiniteDoodle");
            if (container == null) return false;
            Stream stream = null;
            BinaryWriter writer = null;

            try
            {
                stream = container.OpenFile(filename, FileMode.Create, FileAccess.Write, FileShare.Write);
                writer = new BinaryWriter(stream);

                writer.Write((int)0);//怪しげなシグネイチャ //Mysterious signature

                doodle.Save(writer);
            }
            catch (Exception)
            {
                success = false;
            }

            //閉じる
            //Close
            try
            {
                if (writer != null) writer.Close();
                if (stream != null) stream.Close();
            }
            catch (Exception)
            {
                success = false;
            }

            container.Dispose();

            return success;
        }

        public void Draw(SpriteBatch batch)
        {
        }
    }
}
