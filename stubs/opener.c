/*
 * Hands a document or web address that Process.Start opens (UseShellExecute) to the desktop's
 * opener, as Mono means to: Mono 6.8 (Debian's build) first runs the file itself, and when that
 * fails it looks up xdg-open, gnome-open or kfmclient on PATH but never runs it, so the call
 * throws Win32Exception ("Cannot find the specified file", for a data file "Access denied").
 * Built into user32.dll; loading it replaces the runtime's internal call
 * System.Diagnostics.Process::ShellExecuteEx_internal by one that calls the runtime's own and,
 * when that fails for want of a runnable file, calls it again for the opener with the file as
 * its argument. Nothing else changes: a program, e.g. "xdotool", is still run directly.
 */
#include <stdint.h>
#include <mono/metadata/image.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <mono/metadata/loader.h>
#include <mono/metadata/appdomain.h>
#include <mono/utils/mono-error.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED  5

/* System.Diagnostics.Process.ProcInfo, as far as it is read here. */
typedef struct { intptr_t process_handle; int pid; } ProcInfo;

/* The runtime's own: its start info comes as a handle (a pointer to the object's slot). */
typedef MonoBoolean (*ShellExecuteFn)(MonoObject **start_info, ProcInfo *info, MonoError *error);

extern char *monoeg_g_shell_quote(const char *s);
extern char *monoeg_g_strconcat(const char *first, ...);
extern void monoeg_g_free(void *p);

static ShellExecuteFn runtime_shell_execute;
static MonoProperty *prop_file, *prop_args;

static MonoBoolean run(MonoObject *start_info, ProcInfo *info)
{
	MonoError error;
	MonoBoolean ret;

	mono_error_init(&error);
	ret = runtime_shell_execute(&start_info, info, &error);
	if (!mono_error_ok(&error))
	{
		mono_error_cleanup(&error);
		ret = 0;
	}
	return ret;
}

static void set(MonoProperty *prop, MonoObject *obj, MonoObject *value)
{
	void *args[] = { value };
	mono_property_set_value(prop, obj, args, NULL);
}

static MonoBoolean ShellExecuteEx(MonoObject *start_info, ProcInfo *info)
{
	static const char *openers[][2] = { { "xdg-open", "" }, { "gnome-open", "" }, { "kfmclient", "exec " } };
	MonoObject *file, *args;
	char *path, *quoted, *rest, *line;
	int error, i;
	MonoBoolean ret = run(start_info, info);

	error = -info->pid;
	if (ret || (error != ERROR_FILE_NOT_FOUND && error != ERROR_ACCESS_DENIED))
		return ret;

	file = mono_property_get_value(prop_file, start_info, NULL, NULL);
	args = mono_property_get_value(prop_args, start_info, NULL, NULL);
	path = mono_string_to_utf8((MonoString *)file);
	rest = args ? mono_string_to_utf8((MonoString *)args) : NULL;
	quoted = monoeg_g_shell_quote(path);
	for (i = 0; i < 3 && !ret; i++)
	{
		line = monoeg_g_strconcat(openers[i][1], quoted, rest && *rest ? " " : "", rest ? rest : "", NULL);
		set(prop_file, start_info, (MonoObject *)mono_string_new(mono_domain_get(), openers[i][0]));
		set(prop_args, start_info, (MonoObject *)mono_string_new(mono_domain_get(), line));
		monoeg_g_free(line);
		ret = run(start_info, info);
	}
	set(prop_file, start_info, file);
	set(prop_args, start_info, args);
	if (!ret)
		info->pid = -error;
	monoeg_g_free(quoted);
	mono_free(path);
	if (rest)
		mono_free(rest);
	return ret;
}

__attribute__((constructor)) static void opener_init(void)
{
	MonoImage *system = mono_image_loaded("System");
	MonoClass *process, *start_info;
	MonoMethod *method;

	if (!system)
		return;
	process = mono_class_from_name(system, "System.Diagnostics", "Process");
	start_info = mono_class_from_name(system, "System.Diagnostics", "ProcessStartInfo");
	method = process ? mono_class_get_method_from_name(process, "ShellExecuteEx_internal", 2) : NULL;
	if (!method || !start_info)
		return;
	runtime_shell_execute = (ShellExecuteFn)mono_lookup_internal_call(method);
	prop_file = mono_class_get_property_from_name(start_info, "FileName");
	prop_args = mono_class_get_property_from_name(start_info, "Arguments");
	if (runtime_shell_execute && prop_file && prop_args)
		mono_dangerous_add_raw_internal_call("System.Diagnostics.Process::ShellExecuteEx_internal", ShellExecuteEx);
}
