/*
 * Handles posted transactions in the Approvals domain and Transactions scope. Only the CashPayment
 * and BankPayment types are acted on: each becomes a payment with one expense line. The bank
 * account comes from LinkId and the expense account from AccountId, and a supplier is linked when
 * SupplierId is not the "does not exist" marker. Once the payment is saved, a JPG artefact is
 * downloaded to the temp folder through the file resource service and added to the payment's
 * attachments, and the temp file is then deleted.
 */
using System;
using System.IO;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class CreateTransactionVerb : EntityVerb<Sage.Zenvato.API.Transaction,TransactionVerbView>
    {
        public CreateTransactionVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Create Transaction"; }
        }

        protected override string OnGetDescription()
        {
            return "Creates a new transaction record";
        }

        protected override string OnGetVerb()
        {
            return "posttransaction";
        }

        protected override String OnGetDomain()
        {
            return "Approvals";
        }
        
        protected override String OnGetScope()
        {
            return "Transactions";
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            TransactionVerbView myVerbView = GetVerbView(json);
            
            // Any other Type value falls through the switch and nothing is created or reported.
            switch (myVerbView.Type)
            {
                case "CashPayment":
                case "BankPayment":
                    CreatePurchasePaymentOnAccount(context, company, myVerbView);
                    break;
            }
        }

        private void CreatePurchasePaymentOnAccount(VerbDataContext context, Company company, TransactionVerbView myVerbView)
        {
            //Is the payment linked to a supplier?
            bool isSupplierLinked = myVerbView.SupplierId != CustomerSupplierView.SUPPLIER_DOES_NOT_EXIST_GUID;
            Vendor myVendor = null;
            var myPayment = company.Factories.PaymentFactory.Create(); 
            myPayment.AccountReference = EntityReference.Create<Account>(new Guid(myVerbView.LinkId));
            // The bank account's ID is needed later as the code in the artefact specification that
            // names the downloaded file.
            string bankAccountCode = company.Factories.AccountFactory.Load(myPayment.AccountReference).ID;
            // Each payment gets exactly one expense line, which carries the expense account,
            // description and net amount.
            var myExpense = myPayment.AddExpenseLine();
            myExpense.AccountReference = EntityReference.Create<Account>(new Guid(myVerbView.AccountId));           
            if (isSupplierLinked)
            {
                //We have supplier data
                myPayment.VendorReference = EntityReference.Create<Vendor>(new Guid(myVerbView.SupplierId));
                myVendor = company.Factories.VendorFactory.Load(myPayment.VendorReference);
                // With a supplier, the payment method and payee name come from the loaded vendor
                // record.
                myPayment.PaymentMethod = myVendor.PaymentMethod;
                myPayment.MainAddress.Name = myVendor.Name;
            }
            else
            {
                //Payee will be empty if linked from Office 365 receipt. 
                //We need a write-able payee
                myPayment.MainAddress.Name = "Office 365 Payment";
            }
            myPayment.Date = myVerbView.Date;
            // The reference goes through TransactionValidation before use, and its result is cast
            // to string.
            myPayment.ReferenceNumber = (string)TransactionValidation.GetValidatedPropertyValue(TransactionValidation.PROP_NAME_REFERENCE, myVerbView.Reference);
            object myDescriptionValue = TransactionValidation.GetValidatedPropertyValue(TransactionValidation.PROP_NAME_DESCRIPTION, myVerbView.Description);
            // A null validated description falls back to "Expense".
            myDescriptionValue = myDescriptionValue ?? "Expense";
            myExpense.Description = (string)myDescriptionValue;
            myExpense.Amount = myVerbView.NetAmount;
            // The payment is saved before the download is tried, so a failed download still leaves
            // the payment in place, just without an attachment.
            myPayment.Save();
            string newSage50AttachmentFilePath = string.Empty;
            if (GetJPGAttachment(context, company, myVerbView, bankAccountCode, out newSage50AttachmentFilePath))
            {
                myPayment.Attachments.Add(newSage50AttachmentFilePath);
            }
            //Is our temporary file valid? Delete it
            if (File.Exists(newSage50AttachmentFilePath))
            {
                // Deletion runs whether or not the attach happened. File.Exists returns false for
                // an empty path, so nothing is touched when no path was built. If a download threw
                // after the path was set, the path still comes back through the out parameter and
                // any partial file is removed here.
                File.Delete(newSage50AttachmentFilePath);
            }
        }

        /// <summary>
        /// Returns true only when the service is present and the download finishes without an
        /// exception. A missing service leaves the path empty and gives false. A failure is logged
        /// and gives false, but the out path may already hold the temp file location.
        /// </summary>
        private bool GetJPGAttachment(VerbDataContext context, Company company, TransactionVerbView myVerbView, string code, out string newSage50AttachmentFullPath)
        {
            newSage50AttachmentFullPath = String.Empty;
            try
            {
                IFileResourceServiceWithDownload fileResourceService = context.ServiceProvider.GetService<IFileResourceServiceWithDownload>();
                if (fileResourceService != null)
                {
                    // The specification is built from the link type, the bank account code, the
                    // type, the created value, the reference and the "jpg" extension; it supplies
                    // the file name below.
                    ArtefactResourceSpecification fileResourceInfo = new ArtefactResourceSpecification(myVerbView.LinkType, code, myVerbView.Type, myVerbView.Created, myVerbView.Reference, "jpg");
                    string filename = fileResourceInfo.GenerateFileName();
                    newSage50AttachmentFullPath = Path.Combine(Path.GetTempPath(), filename);
                    // GetAwaiter().GetResult() blocks until the download completes and rethrows
                    // the task's own exception rather than an AggregateException.
                    fileResourceService.DownloadArtefactAsync(context.Dataset, fileResourceInfo, newSage50AttachmentFullPath).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                // The error log is keyed by an identifier built from the company's Guid and path,
                // marked as a source engine.
                ErrorLogHelper error = new ErrorLogHelper(CommonHelper.GetDataSourceIdentifier(company.CompanyIdentifier.Guid.ToString(), company.CompanyIdentifier.Path),
                                                   EngineType.Source);
                error.WriteError("Unable to download attachment for " + myVerbView.Reference + " : " + ex.Message);
                return false;
            }
            return newSage50AttachmentFullPath != String.Empty;
        }
    }
}
