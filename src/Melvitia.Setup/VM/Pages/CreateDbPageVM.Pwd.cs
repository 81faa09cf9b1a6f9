/*
 * Password prompts for the three accounts and the unattended run of the whole page. Each Set...Pwd
 * method passes the current password, the account name and a localized access description to
 * SetPwd. It then records whether the user confirmed, and CreateUserWorker checks that flag after
 * its prompt.
 */
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Pages;
using System.ComponentModel;
using System.Windows;
using Melvitia.Setup.Common;

using Melvitia.ObtaZa;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Controls;
using Melvitia.Setup.Properties;

namespace Melvitia.Setup.VM.Pages
{
    partial class CreateDbPageVM
    {
        /// <summary>
        /// On confirmation both the password and its flag are updated; on cancel only the flag is
        /// cleared, so the old password text stays stored.
        /// </summary>
        private void SetReaderPwd()
        {
            string newPwd=null;
            if(SetPwd(ReaderPwd,Consts.READER,LocalStr.Readonly,
                out newPwd))
            {
                ReaderPwd=newPwd;
                ReaderPwdWasSet=true;
            }
            else
            {
                ReaderPwdWasSet=false;
            }
        }        

        private void SetReaderExtraPwd()
        {
            string newPwd=null;
            if(SetPwd(ReaderExtraPwd,Consts.READER_EXTRA,LocalStr.Readrestrictedwrite,
                out newPwd))
            {
                ReaderExtraPwd=newPwd;
                ReaderExtraPwdWasSet=true;
            }
            else
            {
                ReaderExtraPwdWasSet=false;
            }
        }

        private void SetWriterPwd()
        {
            string newPwd=null;
            if(SetPwd(WriterPwd,Consts.WRITER,LocalStr.Readwrite,
                out newPwd))
            {
                WriterPwd=newPwd;
                WriterPwdWasSet=true;
            }
            else
            {
                WriterPwdWasSet=false;
            }
        }
        
        /// <summary>
        /// Runs every step synchronously on the calling thread, in the order database, reader,
        /// extra reader, writer, with a recheck after each step. It stops at the first step whose
        /// flag is still false afterwards, so a later account is never attempted without the
        /// earlier ones. The writer result is not checked because nothing follows it.
        /// </summary>
        public override void RunAuto()
        {
            new RecheckWorker().DoWorker(null,new DoWorkEventArgs(this));
            if(CanCreateDb)
            {
                new CreateDbWorker().DoWorker(null,new DoWorkEventArgs(this));
                new RecheckWorker().DoWorker(null,new DoWorkEventArgs(this));
            }

            // Also covers a database that existed but that RecheckWorker reported as a problem:
            // CanCreateDb was false there, so IsDbCreated stays false.
            if(!IsDbCreated)
            {
                return;
            }

            if(CanCreateReader)
            {
                new CreateUserWorker(CreateUserWorker.UserEnum.Reader).DoWorker(
                    null,new DoWorkEventArgs(this));
                new RecheckWorker().DoWorker(null,new DoWorkEventArgs(this));
            }

            if(!IsReaderCreated)
            {
                return;
            }

            if(CanCreateReaderExtra)
            {
                new CreateUserWorker(CreateUserWorker.UserEnum.ReaderExtra).DoWorker(
                    null,new DoWorkEventArgs(this));
                new RecheckWorker().DoWorker(null,new DoWorkEventArgs(this));
            }

            if(!IsReaderExtraCreated)
            {
                return;
            }

            if(CanCreateWriter)
            {
                new CreateUserWorker(CreateUserWorker.UserEnum.Writer).DoWorker(
                    null,new DoWorkEventArgs(this));
                new RecheckWorker().DoWorker(null,new DoWorkEventArgs(this));
            }
        }
    }
}
