/*
 * Manages the groups of one organization for a Blazor page: it loads the organization's users,
 * courses, group types and non-deleted groups, then keeps per-group caches of members, courses and
 * roles keyed by group id. A page calls SetParameters or InitializeViewModel first, because every
 * action reads these caches. Add, remove and edit methods call the group API, refresh the matching
 * cache entry, and then keep course registrations in step with membership by registering or
 * deleting a user course for each member and course pair. Course and group deletion takes two
 * steps: a grid command stores the target and raises a modal flag, and a Confirm method makes the
 * call.
 */
using AutoMapper;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;
using BelraNo.Client.Pages.InnerPage;
using Telerik.Blazor.Components;
using APIServices.Implementations;
using Microsoft.AspNetCore.Components;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BelraNo.Client.ViewModels.Implementations
{
    /// <summary>
    /// Derives from ObservableObject, so only the properties written through SetProperty raise
    /// change notifications; the dictionaries, auto-properties and modal flags change silently.
    /// </summary>
    public class ManageGroupUsersViewModel : ObservableObject, IManageGroupUsersViewModel
    {
        private readonly IMapper _mapper;
        private readonly IOrganizationApi _organizationApi;
        private readonly IGroupApi _groupApi;
        private readonly IStringLocalizer<ManageGroupUsers> _localizer;
        private readonly UserInfoCache _userInfoCache;
        private List<UserInfoDto> _organizationUsers;
        private List<CourseDto> _organizationCourses;
        private OrganizationDto _organization;
        private List<GroupDto> _organizationGroup;
        /// <summary>
        /// InitializeViewModel writes this field directly on the cached-user path, which skips the
        /// OrganizationId setter and its notification.
        /// </summary>
        private int _organizationId;
        private bool _isLoading;
        private int _currentGroupRoleId;
        private int _currentGroupTypeId;
        /// <summary>
        /// Filled by InitializeViewModel. CreateGroup and UpdateGroup call Find on it, so calling
        /// either one before initialization dereferences a null list.
        /// </summary>
        private List<GroupTypeDto> _currentOrgGroupTypes;


        /// <summary>
        /// CourseDelete and CurrentGroup hold the pending course removal. RemoveCourseFromAGroup
        /// sets them and ConfirmDeleteCourse reads them.
        /// </summary>
        public CourseDto CourseDelete { get; set; } = new();
        public GroupDto CurrentGroup { get; set; } = new();


        private readonly IUserCourseApi _userCourseApi;

        public ManageGroupUsersViewModel(
        IMapper mapper, 
        IOrganizationApi organizationApi, 
        IGroupApi groupApi, 
        IUserCourseApi userCourseApi,
        IStringLocalizer<ManageGroupUsers> localizer, 
        UserInfoCache userInfoCache)
        {
            _mapper = mapper;
            _organizationApi = organizationApi;
            _groupApi = groupApi;
            _localizer = localizer;
            _userInfoCache = userInfoCache;
            _userCourseApi = userCourseApi;
        }

        /// <summary>
        /// Assigned by the page. ShowNotificationToast dereferences it, so it must be set before
        /// any action that reports a result.
        /// </summary>
        public TelerikNotification NotificationToast { get; set; }
        /// <summary>
        /// Holds the last explicit organization id passed to InitializeViewModel. SetParameters
        /// reloads only when the incoming id differs from it. It starts null and is written only on
        /// the explicit-id path.
        /// </summary>
        private string orgString { get; set; }

        /// <summary>
        /// Parsed from the authentication claim during initialization. It is sent as the creator id
        /// and as the acting user in AddGroupUser.
        /// </summary>
        private int userId { get; set; }

        public bool deleteCourseModalShow { get; set; } = false;
        public bool deleteGroupModalShow { get; set; } = false;




        public List<UserInfoDto> OrganizationUsers { get { return _organizationUsers; } set { SetProperty(ref _organizationUsers, value); } }
        public List<CourseDto> OrganizationCourses { get { return _organizationCourses; } set { SetProperty(ref _organizationCourses, value); } }
        public OrganizationDto Organization { get { return _organization; } set { SetProperty(ref _organization, value); } }
        public List<GroupDto> OrganizationGroup { get { return _organizationGroup; } set { SetProperty(ref _organizationGroup, value); } }

        public string CurrentUserName { get; set; }
        public string CurrentCourseName { get; set; }

        public int OrganizationId { get { return _organizationId; } set { SetProperty(ref _organizationId, value); } }

        public bool IsLoading { get { return _isLoading; } set { SetProperty(ref _isLoading, value); } }

        /// <summary>
        /// Member cache keyed by group id. Only InitializeViewModel and CreateGroup create keys.
        /// The Update methods ignore unknown ids, while the enrollment helpers index the dictionary
        /// directly and throw on a missing key.
        /// </summary>
        public Dictionary<int, List<UserGroupDto>> UsersInGroup { get; set; } = new();

        public Dictionary<int, List<GroupCourseDto>> CoursesInGroup { get; set; } = new();

        /// <summary>
        /// Roles allowed in each group, taken from the group's type. UpdateUserGroup indexes it
        /// directly, so a group without an entry throws KeyNotFoundException there.
        /// </summary>
        public Dictionary<int, List<GroupRoleDto>> GroupRolesPerGroup { get; set; } = new();

        /// <summary>
        /// Scratch value: the role loops in InitializeViewModel and CreateGroup overwrite it with
        /// the last fetched list.
        /// </summary>
        public List<GroupRoleDto> groupRoles { get; set; } = new();

        /// <summary>
        /// The role picked in the UI. Zero means no choice, and addUserToAGroup rejects it.
        /// </summary>
        public int CurrentGroupRoleId { get { return _currentGroupRoleId; } set { SetProperty(ref _currentGroupRoleId, value); } }

        public int CurrentGroupTypeId { get { return _currentGroupTypeId; } set { SetProperty(ref _currentGroupTypeId, value); } }

        public List<GroupTypeDto> CurrentOrgGroupTypes { get { return _currentOrgGroupTypes; } set { SetProperty(ref _currentOrgGroupTypes, value); } }

        /// <summary>
        /// Finds the user whose UserName equals CurrentUserName among the loaded organization
        /// users. When nothing matches, FirstOrDefault yields 0, which is reported as no selection.
        /// With duplicate names, the first match wins.
        /// </summary>
        public async Task addUserToAGroup(GroupDto group)
        {
            int addedUserId = _organizationUsers.Where(us => us.UserName == CurrentUserName).Select(us => us.UserID).FirstOrDefault();
            if(addedUserId == 0)
            {
                ShowNotificationToast(_localizer["No user selected"], "error");
                return;
            }
            if (CurrentGroupRoleId == 0)
            {
                ShowNotificationToast(_localizer["No group role is selected"], "error");
                return;
            }

            UserGroupInputModel userGroupInput = new()
            {
                UserId = addedUserId,
                GroupId = group.GroupId,
                CreatorId = userId,
                GroupRoleId = CurrentGroupRoleId
            };
            // The acting userId is the second argument, while the added user's id travels inside
            // the input model.
            var GroupUser = await _groupApi.AddGroupUser(group.GroupId, userId, userGroupInput);
            // The member cache is refreshed whether or not the add succeeded, so the grid shows
            // what the server returns.
            await UpdateUsersInGroup(group.GroupId);


            // Enrollment runs only when AddGroupUser succeeded; each course currently cached for
            // the group is then registered for the user.
            if (GroupUser != null)
                await AddUserCoursesOnAddUser(addedUserId, group.GroupId);
            if (GroupUser == null)
                ShowNotificationToast(_localizer["Could not add user to the group"], "error");
            else
                ShowNotificationToast(_localizer["User successfully added to the group"], "success");

            // Cleared so the next add needs a new selection. This is a plain property, so no
            // notification is raised.
            CurrentUserName = null;
        }

        


        /// <summary>
        /// Resolves the course by exact name against the organization's courses. Zero from
        /// FirstOrDefault means no match, and with duplicate names the first course wins.
        /// </summary>
        public async Task addCourseToAGroup(GroupDto group)
        {
            int addedCourseId = _organizationCourses.Where(course => course.Name == CurrentCourseName).Select(course => course.CourseId).FirstOrDefault();
            if (addedCourseId == 0)
            {
                ShowNotificationToast(_localizer["No course selected"], "error");
                return;
            }
            GroupCourseInputModel groupCourseInput = new()
            {
                CourseId = addedCourseId,
                GroupId = group.GroupId,
                CreatorId = userId
            };
            var groupCourse = await _groupApi.AddGroupCourse(group.GroupId, addedCourseId, groupCourseInput);
            // The course list is refreshed before enrollment. The member list used by enrollment
            // is the one already cached.
            await UpdateCoursesInGroup(group.GroupId);

            // Every user in the cached member list is registered for the new course, once
            // AddGroupCourse has succeeded.
            if (groupCourse != null)
                await AddUserCoursesOnAddCourse(addedCourseId, group.GroupId);
            if (groupCourse == null)
                ShowNotificationToast(_localizer["Could not add course to the group"], "error");
            else
                ShowNotificationToast(_localizer["Course successfully added to the group"], "success");

            CurrentCourseName = null;
        }

        /// <summary>
        /// args.Item must be a UserGroupDto row, otherwise the cast throws. On failure, caches and
        /// registrations are left untouched.
        /// </summary>
        public async Task removeUserFromAGroup(GridCommandEventArgs args, GroupDto group)
        {
            UserInfoDto user = ((UserGroupDto)args.Item).User;
            if (!await _groupApi.RemoveGroupUser(group.GroupId, user.UserID))
            {
                ShowNotificationToast(_localizer["Unable to remove user from the group"], "error");
                return;
            }
            await UpdateUsersInGroup(group.GroupId);

            // Unregisters the user only from the courses currently cached for the group, one
            // DeleteUserCourse call per course.
            await DeleteUserCoursesOnDeleteUser(user.UserID, group.GroupId);

            ShowNotificationToast(_localizer["User removed from the group"], "success");
        }

        /// <summary>
        /// Nothing is removed yet. The method records the course and group and raises the modal
        /// flag; ConfirmDeleteCourse performs the removal and CloseDeleteCourseModal cancels it.
        /// </summary>
        public async Task RemoveCourseFromAGroup(GridCommandEventArgs args, GroupDto group)
        {
            deleteCourseModalShow = true;
            CourseDelete = ((GroupCourseDto)args.Item).Course;
            CurrentGroup = group;
        }

        

        /// <summary>
        /// Only refreshes groups already present in the cache; an unknown id is silently ignored,
        /// so a group must be seeded by InitializeViewModel or CreateGroup first.
        /// </summary>
        public async Task UpdateUsersInGroup(int groupId)
        {
            if (UsersInGroup.ContainsKey(groupId))
            {
                UsersInGroup[groupId] = await _groupApi.GetGroupUsersData(groupId);
            }
        }
        /// <summary>
        /// Makes one RegisterForCourse call per cached course, in order. The parameter userId hides
        /// the userId property inside this method. For example, with three courses cached, three
        /// calls are made.
        /// </summary>
        private async Task AddUserCoursesOnAddUser(int userId, int groupID)
        {
            foreach (GroupCourseDto course in CoursesInGroup[groupID])
            {
                await _userCourseApi.RegisterForCourse(userId, course.Course.CourseId,groupID );
            }
        }
         
        /// <summary>
        /// Registers every cached member of the group for the given course, one call per member, in
        /// order.
        /// </summary>
        private async Task AddUserCoursesOnAddCourse(int courseId, int groupID)
        {
            foreach (var UserGroup in UsersInGroup[groupID])
            {
                await _userCourseApi.RegisterForCourse(UserGroup.User.UserID, courseId, groupID);
            }
        }

        /// <summary>
        /// Runs after the course cache refresh and uses the cached member list to delete each
        /// member's registration for the removed course.
        /// </summary>
        private async Task DeleteUserCoursesOnDeleteCourse(int courseID, int groupID)
        {
        
        foreach(var UserGroup in UsersInGroup[groupID])
        {
                await _userCourseApi.DeleteUserCourse(UserGroup.User.UserID, courseID,  groupID);
            }
        }

       /// <summary>
       /// Runs after the member cache refresh, so the deleted user is no longer listed, but the
       /// course list is still the cached one.
       /// </summary>
       private async Task DeleteUserCoursesOnDeleteUser(int UserID, int groupID)
        {

            foreach (var course in CoursesInGroup[groupID])
            {
                await _userCourseApi.DeleteUserCourse(UserID, course.Course.CourseId, groupID);
            }
        }

        /// <summary>
        /// Follows the same rule as UpdateUsersInGroup: only existing keys are replaced, and an
        /// unknown id is ignored.
        /// </summary>
        public async Task UpdateCoursesInGroup(int groupId)
        {
            if (CoursesInGroup.ContainsKey(groupId))
            {
                CoursesInGroup[groupId] = await _groupApi.GetGroupCoursesData(groupId);
            }
        }

        public async Task<List<UserGroupDto>> GetGroupUsersDataAsync(int groupId)
        {
            return await _groupApi.GetGroupUsersData(groupId);
        }

        /// <summary>
        /// Synchronous wrapper that waits on the async call through Result. It reads the server
        /// directly and does not touch UsersInGroup.
        /// </summary>
        public List<UserGroupDto> GetGroupUsersData(int groupId)
        {
            return GetGroupUsersDataAsync(groupId).Result;
        }

        public async Task<List<GroupCourseDto>> GetGroupCoursesDataAsync(int groupId)
        {
            return await _groupApi.GetGroupCoursesData(groupId);
        }

        /// <summary>
        /// Synchronous wrapper that waits through Result. It does not read or write CoursesInGroup.
        /// </summary>
        public List<GroupCourseDto> GetGroupCoursesData(int groupId)
        {
            return GetGroupCoursesDataAsync(groupId).Result;
        }

        /// <summary>
        /// Assigns OrganizationGroup twice, first the full server list and then only the entries
        /// whose IsDeleted is false, so listeners see two changes.
        /// </summary>
        private async Task getGroups()
        {
            OrganizationGroup = await _groupApi.GetGroupsInOrganization(OrganizationId);
            OrganizationGroup = OrganizationGroup.Where(g => g.IsDeleted == false).ToList();
        }

        /// <summary>
        /// The group type comes from the CurrentGroupTypeId selection, not from the grid row. The
        /// row's own type value is overwritten.
        /// </summary>
        public async Task CreateGroup(GridCommandEventArgs args)
        {
            IsLoading = true;
            GroupDto group = (GroupDto)args.Item;
            if (group == null)
            {
                ShowNotificationToast("Group is null", "error");
                return;
            }

            group.GroupType = _currentOrgGroupTypes.Find(gt => gt.GroupTypeId == _currentGroupTypeId);
            if (group.GroupType == null)
            {
                ShowNotificationToast(_localizer["Group needs a group type"], "error");
                IsLoading = false;
                return;
            }

            group.Organization = Organization;
            // Only the id is set on the creator. The mapper builds the GroupInputModel from this
            // object.
            group.Creator = new UserInfoDto { UserID = userId };
            GroupDto createdGroup = await _groupApi.AddGroup(_mapper.Map<GroupInputModel>(group));
            if (createdGroup == null)
            {
                ShowNotificationToast(_localizer["Unable to create group"], "error");
                IsLoading = false;
                return;
            }

            // Seeds empty caches so that later Update calls for the new group refresh it instead
            // of ignoring it. Dictionary.Add throws if the id is already a key.
            UsersInGroup.Add(createdGroup.GroupId, new List<UserGroupDto>());
            CoursesInGroup.Add(createdGroup.GroupId, new List<GroupCourseDto>());

            await getGroups();
            ShowNotificationToast(_localizer["Group successfully created"], "success");
            IsLoading = false;

            // Fetches roles for each listed group that has a type. The ContainsKey check keeps
            // existing entries, so only groups without roles, such as the new one, gain a list,
            // even though a fetch is made for every group.
            foreach (GroupDto g in OrganizationGroup.Where(g => g.IsDeleted == false))
            {
                if (g.GroupType != null)
                {   
                    groupRoles = await _groupApi.GetGroupTypeRoles(g.GroupType.GroupTypeId);
                    if(!GroupRolesPerGroup.ContainsKey(g.GroupId))
                    {
                        GroupRolesPerGroup.TryAdd(g.GroupId, groupRoles);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the group type with the current selection before mapping. GroupRolesPerGroup is
        /// not refetched, so the roles cached for the old type stay in place.
        /// </summary>
        public async Task UpdateGroup(GridCommandEventArgs args)
        {
            IsLoading = true;
            GroupDto group = (GroupDto)args.Item;

            group.GroupType = _currentOrgGroupTypes.Find(gt => gt.GroupTypeId == _currentGroupTypeId);
            if (group.GroupType == null)
            {
                ShowNotificationToast(_localizer["Group needs a group type"], "error");
                IsLoading = false;
                return;
            }

            var editedGroup = await _groupApi.EditGroup(group.GroupId, _mapper.Map<GroupInputModel>(group));

            // The group list is reloaded whether or not the edit succeeded, and IsLoading is
            // cleared before the result toast.
            await getGroups();
            IsLoading = false;
            if (editedGroup != null)
                ShowNotificationToast(_localizer["Group successfully edited"], "success");
            else
            {
                ShowNotificationToast(_localizer["Unable to edit group"], "error");
            }
        }

        /// <summary>
        /// args.Item must be a UserGroupDto whose Group is set. The group id selects the role list,
        /// and CurrentGroupRoleId selects the role within it.
        /// </summary>
        public async Task UpdateUserGroup(GridCommandEventArgs args)
        {
            UserGroupDto userGroupToEdit = (UserGroupDto)args.Item;

            // Looks up the role among the roles of this group's type. Find returns null if no
            // role matches, for example the member's role of the group's former type.
            userGroupToEdit.GroupRole = GroupRolesPerGroup[userGroupToEdit.Group.GroupId].Find(x => x.GroupRoleId == CurrentGroupRoleId);
            if (userGroupToEdit.GroupRole == null)
            {
                ShowNotificationToast(_localizer["No group role is selected"], "error");
                return;
            }

            // The original CreatorId is kept. Only the role taken from the current selection
            // changes.
            UserGroupInputModel userGroupModel = new UserGroupInputModel()
            {
                CreatorId = userGroupToEdit.CreatorId,
                GroupId = userGroupToEdit.Group.GroupId,
                GroupRoleId = userGroupToEdit.GroupRole.GroupRoleId,
                UserId = userGroupToEdit.User.UserID
            };

            var editedUserGroup = await _groupApi.EditUserGroup(userGroupToEdit.UserGroupId, userGroupModel);

            // The key remains after this step, so UpdateUsersInGroup still refreshes the entry and
            // replaces the null with server data.
            UsersInGroup[userGroupToEdit.Group.GroupId] = null;

            await UpdateUsersInGroup(userGroupToEdit.Group.GroupId);

            // These two messages are passed without the localizer, unlike the other toasts.
            if (editedUserGroup == null)
                ShowNotificationToast("Could not edit group user", "error");
            else
                ShowNotificationToast("Group user successfully edited", "success");
        }

        public GroupDto GroupToDelete { get; set; } = new();

        /// <summary>
        /// Same two-step pattern as course removal: the row is stored and the flag raised, then
        /// ConfirmDeleteGroup or CloseDeleteGroupModal follows.
        /// </summary>
        public async Task DeleteGroup(GridCommandEventArgs args)
        {
            deleteGroupModalShow = true;
            GroupToDelete = (GroupDto)args.Item;
        }

        /// <summary>
        /// themeColor is used with the values "error" and "success" in this class.
        /// </summary>
        public void ShowNotificationToast(string text, string themeColor)
        {
            NotificationToast.Show(new NotificationModel { Text = text, ThemeColor = themeColor });
        }

        /// <summary>
        /// Loading is tracked through the _isLoading field, so the start and normal end of loading
        /// raise no notification; only the early return uses the IsLoading setter.
        /// </summary>
        public async Task InitializeViewModel(string organizationId, Task<AuthenticationState> authenticationState)
        {
            _isLoading = true;
            var user = await authenticationState;
            // First throws if the claim is absent, and int.Parse throws if its value is not
            // numeric.
            userId = int.Parse(user.User.Claims.First(m => m.Type == "extension_MarvinUserId").Value);

            // A null id falls back to the first organization in the cached user info. If the user
            // has none, loading stops with the lists unset.
            if (organizationId == null)
            {
                var userInfo = await _userInfoCache.GetUserInfo();
                _organization = userInfo.Organizations.FirstOrDefault();
                if (Organization != null)
                    _organizationId = Organization.OrganizationId;
                else
                {
                    IsLoading = false;
                    return;
                }
                    
            }
            else
            {
                orgString = organizationId;
                // int.Parse throws on a non-numeric id, and orgString has already been updated
                // before that.
                OrganizationId = int.Parse(organizationId);
                Organization = await _organizationApi.GetOrganization(OrganizationId);
            }
               
            OrganizationUsers = await _organizationApi.GetOrganizationUsers(OrganizationId);
            OrganizationCourses = await _organizationApi.GetOrganizationCourses(OrganizationId);
            _currentOrgGroupTypes = await _groupApi.GetGroupTypesInOrganization(OrganizationId);
            await getGroups();

            // For each group, roles (only when the group has a type), members and courses are
            // fetched one after another. TryAdd never overwrites, and the dictionaries are not
            // cleared, so reloading for another organization adds new keys but keeps old ones
            // unchanged.
            foreach (GroupDto g in OrganizationGroup.Where(g => g.IsDeleted == false))
            {
                if (g.GroupType != null)
                {
                    groupRoles = await _groupApi.GetGroupTypeRoles(g.GroupType.GroupTypeId);
                    GroupRolesPerGroup.TryAdd(g.GroupId, groupRoles);
                }

                List<UserGroupDto> users = await _groupApi.GetGroupUsersData(g.GroupId);
                List<GroupCourseDto> courses = await _groupApi.GetGroupCoursesData(g.GroupId);

                UsersInGroup.TryAdd(g.GroupId, users);
                CoursesInGroup.TryAdd(g.GroupId, courses);
            }

            _isLoading = false;
        }

        /// <summary>
        /// Reloads only when the id changes. For example, a second call with "5" after "5" does
        /// nothing.
        /// </summary>
        public async Task SetParameters(string organizationId, Task<AuthenticationState> authenticationState)
        {
            if (organizationId != orgString)
            {
                await InitializeViewModel(organizationId, authenticationState);
            }
        }

        public void CloseDeleteCourseModal()
        {
            deleteCourseModalShow = false;
        }

        /// <summary>
        /// The modal closes before the request is made. A failed removal leaves both the caches and
        /// the registrations unchanged.
        /// </summary>
        public async Task ConfirmDeleteCourse()
        {
            deleteCourseModalShow = false;

            if (!await _groupApi.RemoveGroupCourse(CurrentGroup.GroupId, CourseDelete.CourseId))
            {
                ShowNotificationToast(_localizer["Unable to remove course from the group"], "error");
                return;
            }
            await UpdateCoursesInGroup(CurrentGroup.GroupId);

            // Every cached member of the group is unregistered from the removed course.
            await DeleteUserCoursesOnDeleteCourse(CourseDelete.CourseId, CurrentGroup.GroupId);

            ShowNotificationToast(_localizer["Course removed from the group"], "success");
            
        }
        
        /// <summary>
        /// GroupToDelete must have a non-null SubGroups list.
        /// </summary>
        public async Task ConfirmDeleteGroup()
        {
            deleteGroupModalShow = false;
            IsLoading= true;

            // Counts only subgroups that are not deleted. For example, with two subgroups of which
            // one is deleted, the count is 1 and the delete is refused.
            if(GroupToDelete.SubGroups.Where(gr =>  gr.IsDeleted == false).ToList().Count > 0)
            {
                ShowNotificationToast(_localizer["Cannot delete a group which has subgroups"], "error");
                IsLoading = false;
                return;
            }

            bool isSuccessfull = await _groupApi.DeleteGroup(GroupToDelete.GroupId);
            IsLoading = false;
            
            if(isSuccessfull)
            {
                // Both cache entries are dropped so stale members and courses are not kept.
                // GroupRolesPerGroup keeps its entry for the id.
                if (UsersInGroup.ContainsKey(GroupToDelete.GroupId)) {
                    UsersInGroup.Remove(GroupToDelete.GroupId); 
                }

                if (CoursesInGroup.ContainsKey(GroupToDelete.GroupId)) { 
                    CoursesInGroup.Remove(GroupToDelete.GroupId); 
                }

                // List.Remove matches by Equals, so the stored grid row must be found in the list
                // for the group to leave it. Writing to the field skips the OrganizationGroup
                // notification.
                _organizationGroup.Remove(GroupToDelete);
                    
                ShowNotificationToast(_localizer["Group successfully deleted"], "success");
            }
            else
            {
                ShowNotificationToast(_localizer["Unable to delete group"], "error");
            }
        }

        public void CloseDeleteGroupModal() 
        { 
            deleteGroupModalShow = false; 
        }

        /// <summary>
        /// Sends only the id and the new name. The rest of the group is not changed on the server.
        /// </summary>
        public async Task EditGroupName(int groupId, string newName)
        {
            bool isSuccess = await _groupApi.EditGroupName(groupId, newName);

            // The local name changes only when the server accepted it. First throws if the id is
            // not in the list.
            if (isSuccess)
            {
                OrganizationGroup.First(g => g.GroupId == groupId).Name = newName;
                ShowNotificationToast(_localizer["Group name changed"], "success");
            }
            else
            {
                ShowNotificationToast(_localizer["Failed to change group name"], "error");
            }
        }
    }
}
