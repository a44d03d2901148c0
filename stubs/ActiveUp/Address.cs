// Stand-in for ActiveUp.Net.Mail.Address and AddressCollection (mail addresses of a Message).
using System.Collections.Generic;
using MimeKit;

namespace ActiveUp.Net.Mail
{
    public class Address
    {
        public Address()
        {
        }

        public Address(string email)
        {
            Email = email;
        }

        public string Email { get; set; }

        internal MailboxAddress ToMailbox()
        {
            return MailboxAddress.Parse(Email);
        }
    }

    public class AddressCollection : List<Address>
    {
        public void Add(string email)
        {
            Add(new Address(email));
        }
    }
}
