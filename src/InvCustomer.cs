/*
 * Gives invoices, stock documents and stock invoices one customer view. InvCustomer and contact
 * are customer shapes sent by the services, and each has a Customer property that wraps it.
 * Customer holds one of four source shapes and answers Id, address, tax number and name from
 * whichever one is set. A new wrapper is built on each read of those Customer properties.
 * Addresses of the GS shapes are converted to address objects on every call.
 */
using System;

namespace bradaLin
{
    /// <summary>
    /// Recipient shape of an invoice; the tax number sits one level deeper, in taxIdNo.value.
    /// </summary>
    public class InvCustomer
    {
        public string name { get; set; }
        public string name2 { get; set; }
        public address address { get; set; }
        public taxIdNoClass taxIdNo { get; set; }
        public string clientUniqueId { get; set; }

        public Customer Customer
        {
            get
            {
                return new Customer(this);
            }
        }
        public class taxIdNoClass
        {
            public string value { get; set; }
        }
    }

    /// <summary>
    /// Contact of a stock document. CommonDocument also builds one from reservation invoice fields.
    /// </summary>
    public class contact
    {
        public int id { get; set; }
        public string name { get; set; }
        public address address { get; set; }
        public contactDetails contactDetails { get; set; }
        public string taxIdNo { get; set; }
        public Customer Customer
        {
            get
            {
                return new Customer(this);
            }
        }
    }
    public class Customer
    {
        /// <summary>
        /// Each constructor sets one of these, and the parameterless one sets none.
        /// </summary>
        private contact contact;
        private InvCustomer invCust;
        private GSContact gscontact;
        private GsInvCustomer gsInvCust;

        public Customer(contact _con)
        {
            this.contact = _con;
        }
        public Customer(InvCustomer _invc)
        {
            this.invCust = _invc;
        }
        public Customer(GsInvCustomer _gsinvc)
        {
            this.gsInvCust = _gsinvc;
        }
        public Customer()
        {
            
        }
        public Customer(GSContact _gsc)
        {
            this.gscontact = _gsc;
        }
        /// <summary>
        /// Numeric ids are turned into strings, while an invoice customer gives its clientUniqueId.
        /// Id, address and name try invCust last without a null check, so they expect one source to
        /// be set.
        /// </summary>
        public string Id
        {
            get
            {
                if (this.contact != null)
                {
                    return this.contact.id.ToString();
                }
                else if (this.gscontact != null)
                {
                    return this.gscontact.id.ToString();
                }
                else if (this.gsInvCust != null)
                {
                    return this.gsInvCust.id.ToString();
                }
                else
                {
                    return this.invCust.clientUniqueId;
                }
            }
        }
        public address address
        {
            get
            {
                if (this.contact != null)
                {
                    return this.contact.address;
                }
                else if (this.gscontact != null)
                {
                    return new address(this.gscontact.address);
                }
                else if (this.gsInvCust != null)
                {
                    return new address(this.gsInvCust.address);
                }
                else
                {
                    return this.invCust.address;
                }
            }
        }

        /// <summary>
        /// Here invCust is checked before the GS shapes, unlike in the other properties. Every
        /// missing value ends as an empty string instead of null.
        /// </summary>
        public string taxIdNo
        {
            get
            {
                if (this.contact != null)
                {
                    return this.contact.taxIdNo;
                }
                else if (this.invCust != null && this.invCust.taxIdNo != null && this.invCust.taxIdNo.value != null)
                {
                    return this.invCust.taxIdNo.value;
                }
                else if (this.gscontact != null && this.gscontact.tax_id_no != null)
                {
                    return this.gscontact.tax_id_no;
                }
                else if (this.gsInvCust != null && this.gsInvCust.tax_id_no != null)
                {
                    return this.gsInvCust.tax_id_no;
                }
                else return "";
            }
        }
        public string name
        {
            get
            {

                if (this.contact != null)
                {
                    return this.contact.name;
                }
                else if (gscontact != null)
                {
                    return gscontact.name;
                }
                else if (this.gsInvCust != null)
                {
                    // Joining with a space and trimming drops the gap when a part is missing: name
                    // North with name2 null gives North.
                    return (this.gsInvCust.name + " " + this.gsInvCust.name2).Trim(); 
                }
                else
                {
                    return (this.invCust.name + " " + this.invCust.name2).Trim();
                }
            }
        }
    }
}
