/*
 * Wraps a Microsoft Graph client, signed in with an app's client secret, and exposes user, group,
 * group-membership and application operations through nested helper objects. The constructor
 * builds one GraphServiceClient and passes itself to each helper. Every helper reads the client
 * through that provider on each call, so they all share one client and one credential. Name
 * lookups build OData filter or search expressions, listing methods follow next-page links until
 * none remain, and write methods pass SDK model objects straight to the matching endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using RalraTia.Logging;

namespace RalraTia.Core.Azure
{
    public class GraphProvider //          https://learn.microsoft.com/en-us/graph/sdks/sdks-overview?source=recommendations
    {
        /// <summary>
        /// The one client that every nested helper reaches through its provider reference; it is
        /// assigned only in the constructor.
        /// </summary>
        private GraphServiceClient graphClient { get; set; }
        /// <summary>
        /// The ".default" scope asks for whatever application permissions have been granted to the
        /// app registration, which is the form the client-credential flow uses.
        /// </summary>
        private readonly string[] scopes = new[] { "https://graph.microsoft.com/.default" };

        public GraphUser Users { get; private set; }
        public GraphGroup Groups { get; private set; }
        public GraphApp Apps { get; private set; }

        /// <summary>
        /// Config must supply the tenant ID, client ID and secret. The helpers keep only a
        /// reference to this instance and read the client from it when they call, so they always
        /// use the client created here.
        /// </summary>
        public GraphProvider(IConfig Config)
        {
            graphClient = CreateGraphClient(Config.TenantID, Config.ClientID, Config.ClientSecret);
            Users = new GraphUser(this);
            Groups = new GraphGroup(this);
            Apps = new GraphApp(this);
        }

        private GraphServiceClient CreateGraphClient(string tenantId, string clientId, string clientSecret)
        {
            // The authority is fixed to the Azure public cloud, so the token is requested from
            // that cloud's sign-in endpoint whatever tenant is given.
            var credentialOptions = new TokenCredentialOptions() { AuthorityHost = AzureAuthorityHosts.AzurePublicCloud };
            var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret, credentialOptions);
            return new GraphServiceClient(clientSecretCredential, scopes);
        }

        public class GraphUser
        {
            private readonly GraphProvider provider;
            private GraphServiceClient graphClient => provider.graphClient;
            internal GraphUser(GraphProvider provider) { this.provider = provider; }

            public async Task<List<User>> SearchByName(string displayName)
            {
                var result = await graphClient.Users.GetAsync(requestConfiguration =>
                {
                    // The term is sent as a quoted "displayName:term" search. Graph needs the
                    // eventual ConsistencyLevel header for $search on directory objects, so the
                    // request is rejected without the header on the next line.
                    requestConfiguration.QueryParameters.Search = "\"displayName:" + displayName + "\"";
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                });
                return result?.Value;
            }

            public async Task<User> GetByDisplayName(string displayName)
            {
                var result = await graphClient.Users.GetAsync(requestConfiguration =>
                {
                    // Single quotes are doubled as OData string literals require, so O'Brien
                    // becomes O''Brien. Only the first match is returned, and null comes back when
                    // nothing matches.
                    requestConfiguration.QueryParameters.Filter = $"(displayName eq '{displayName?.Replace("'", "''")}')";
                });
                return result?.Value?.FirstOrDefault();
            }

            public async Task<List<User>> GetByEmail(string mail)
            {
                var result = await graphClient.Users.GetAsync(requestConfiguration =>
                {
                    // Every user whose mail equals the value is returned. The list may be empty,
                    // and it is null only when the response itself is null.
                    requestConfiguration.QueryParameters.Filter = $"(mail eq '{mail?.Replace("'", "''")}')";
                });
                return result?.Value;
            }

            public async Task<List<User>> All()
            {
                // When the first response or its list is null, the loop is skipped and null is
                // returned.
                var result = await graphClient.Users.GetAsync();
                var users = result?.Value;
                // The service returns one page at a time; the next-page link leads to the rest.
                while (users != null && result.OdataNextLink != null)
                {
                    result = await graphClient.Users.WithUrl(result.OdataNextLink).GetAsync();
                    users.AddRange(result.Value);
                }
                return users;
            }

            public async Task<User> Get(string id)
            {
                return await graphClient.Users[id].GetAsync();
            }

            public async Task<Invitation> CreateExternal(Invitation invitation)
            {
                return await graphClient.Invitations.PostAsync(invitation);
            }

            public async Task Update(User user)
            {
                await graphClient.Users[user.Id].PatchAsync(user);
            }

            public async Task Delete(string id, bool purge = false)
            {
                // This moves the user to deleted items. Without purge the user can still be
                // restored from there.
                await graphClient.Users[id].DeleteAsync();

                if (purge)
                {
                    // When purge is set, the calling thread is blocked for ten seconds before the
                    // user is removed permanently from the directory's deleted items.
                    Thread.Sleep(10000);
                    await graphClient.Directory.DeletedItems[id].DeleteAsync();
                }
            }

            public async Task Invite(Invitation invitation, string message)
            {
                try
                {
                    // A new invitation is built that copies only the email, the redirect URL and
                    // the invited user's ID from the argument, so invitation.InvitedUser must not
                    // be null. ResetRedemption makes the existing guest redeem again, and the
                    // custom message body is sent with the email.
                    Invitation newInvitation = new Invitation
                    {
                        InvitedUserEmailAddress = invitation.InvitedUserEmailAddress,
                        InviteRedirectUrl = invitation.InviteRedirectUrl,
                        InvitedUser = new User { Id = invitation.InvitedUser.Id },
                        ResetRedemption = true,
                        SendInvitationMessage = true,
                        InvitedUserMessageInfo = new InvitedUserMessageInfo()
                        {
                            CustomizedMessageBody = message
                        }
                    };
                    await graphClient.Invitations.PostAsync(newInvitation);
                }
                catch { throw; }
            }
        }

        public class GraphGroup
        {
            public GraphMember Members { get; set; }
            private readonly GraphProvider provider;
            private GraphServiceClient graphClient => provider.graphClient;
            /// <summary>
            /// Members gets the provider rather than this group, so each of its calls must be given
            /// the group ID.
            /// </summary>
            internal GraphGroup(GraphProvider provider) { this.provider = provider; Members = new GraphMember(provider); }


            public async Task<List<Group>> SearchByName(string displayName)
            {
                var result = await graphClient.Groups.GetAsync(requestConfiguration =>
                {
                    // Same quoted search and consistency header as the user search, applied to
                    // groups.
                    requestConfiguration.QueryParameters.Search = "\"displayName:" + displayName + "\"";
                    requestConfiguration.Headers.Add("ConsistencyLevel", "eventual");
                });
                return result?.Value;
            }

            public async Task<Group> GetByName(string group)
            {
                var result = await graphClient.Groups.GetAsync(requestConfiguration =>
                {
                    // The first group whose display name matches exactly is returned, or null.
                    requestConfiguration.QueryParameters.Filter = $"(displayName eq '{group?.Replace("'", "''")}')";
                });
                return result?.Value?.FirstOrDefault();
            }

            public async Task<List<Group>> GetByNames(string[] groups)
            {
                try
                {
                    string filterString = string.Empty;
                    // For ["A","B"] the loop builds "displayName eq 'A' or displayName eq 'B'",
                    // and the next step wraps it as "(…)".
                    for (int i = 0; i < groups.Length; i++)
                    {
                        if (i == 0) filterString += $"displayName eq '{groups[i]?.Replace("'", "''")}'";
                        else filterString += $" or displayName eq '{groups[i]?.Replace("'", "''")}'";
                    }
                    // An empty array builds an empty string, so no request is sent and null is
                    // returned.
                    if (filterString.Length > 0)
                    {
                        filterString = "(" + filterString + ")";
                        var result = await graphClient.Groups.GetAsync(requestConfiguration =>
                        {
                            requestConfiguration.QueryParameters.Filter = filterString;
                        });
                        return result?.Value;
                    }
                }
                catch { }
                return null;
            }

            public async Task<List<Group>> All()
            {
                // Paging works the same way as in the user listing, and null is returned when the
                // first page is missing.
                var result = await graphClient.Groups.GetAsync();
                var groups = result?.Value;
                // The service returns one page at a time; the next-page link leads to the rest.
                while (groups != null && result.OdataNextLink != null)
                {
                    result = await graphClient.Groups.WithUrl(result.OdataNextLink).GetAsync();
                    groups.AddRange(result.Value);
                }
                return groups;
            }

            public async Task<Group> Get(string id)
            {
                return await graphClient.Groups[id].GetAsync();
            }

            public async Task<Group> Create(Group group)
            {
                return await graphClient.Groups.PostAsync(group);
            }

            /// <summary>
            /// Groups are created one at a time, in order, and the results keep that order. An
            /// exception stops the loop, and groups already created remain.
            /// </summary>
            public async Task<List<Group>> Create(List<Group> groups)
            {
                List<Group> returnGroupList = new List<Group>();
                foreach (var group in groups)
                {
                    returnGroupList.Add(await Create(group));
                }
                return returnGroupList;
            }

            public async Task Delete(string id)
            {
                await graphClient.Groups[id].DeleteAsync();
            }

            public async Task DeleteByName(string groupName)
            {
                // The named group must exist. When none matches, GetByName returns null and
                // reading Id on the next line throws.
                var group = await GetByName(groupName);
                await graphClient.Groups[group.Id].DeleteAsync();
            }

            public class GraphMember
            {
                private readonly GraphProvider provider;
                private GraphServiceClient graphClient => provider.graphClient;
                internal GraphMember(GraphProvider provider) { this.provider = provider; }

                /// <summary>
                /// The member argument holds a reference to an existing directory object, so only
                /// the membership link is created and no new object is made.
                /// </summary>
                public async Task Add(string GroupId, ReferenceCreate member)
                {
                    await graphClient.Groups[GroupId].Members.Ref.PostAsync(member);
                }

                public async Task Delete(string GroupId, string MemberId)
                {
                    // Deleting through Ref removes only the membership, and the member object
                    // itself remains in the directory.
                    await graphClient.Groups[GroupId].Members[MemberId].Ref.DeleteAsync();
                }

            }
        }

        public class GraphApp
        {
            private readonly GraphProvider provider;
            private GraphServiceClient graphClient => provider.graphClient;
            internal GraphApp(GraphProvider provider) { this.provider = provider; }

            public async Task<List<Application>> All()
            {
                // Applications are paged the same way as users and groups.
                var result = await graphClient.Applications.GetAsync();
                var apps = result?.Value;
                // The service returns one page at a time; the next-page link leads to the rest.
                while (apps != null && result.OdataNextLink != null)
                {
                    result = await graphClient.Applications.WithUrl(result.OdataNextLink).GetAsync();
                    apps.AddRange(result.Value);
                }
                return apps;
            }

            public async Task<Application> Get(string id)
            {
                return await graphClient.Applications[id].GetAsync();
            }

            public async Task<Application> GetByName(string app)
            {
                var result = await graphClient.Applications.GetAsync(requestConfiguration =>
                {
                    // The first application whose display name matches is returned, or null, with
                    // single quotes doubled as in the other filters.
                    requestConfiguration.QueryParameters.Filter = $"(displayName eq '{app?.Replace("'", "''")}')";
                });
                return result?.Value?.FirstOrDefault();
            }
        }
    }
}
